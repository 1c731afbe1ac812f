/*
 * Collects SNMP rows for the OID report and renders them as one standalone HTML page. Walk and
 * Build both drive SnmpClient.Walk with a callback that decides after each row whether to go on,
 * skip ahead or stop. Build adds the catalog roots, skipping of excluded branches, the shared row
 * cap, cancellation through the progress callback, and timing. ToHtml groups the collected rows by
 * MIB module in first-seen order, then writes a device summary and one table per module, passing
 * every free text through H.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace ObvoLin
{
    /// <summary>Resultado de um relatório de OIDs.</summary>
    public sealed class OidReport
    {
        /// <summary>
        /// Rows in walk order, root after root.
        /// </summary>
        public List<VarBind> All = new List<VarBind>();
        public TimeSpan Elapsed;
        public bool Cancelled;
    }

    /// <summary>SNMP walk and the OID report (essential or complete) with its HTML page.</summary>
    public static class ReportBuilder
    {
        /// <summary>
        /// In Build this cap applies to all roots together, not to each root.
        /// </summary>
        public const int ReportLimit = 50000;

        /// <summary>Every VarBind under root, stopping at limit rows with truncated set.</summary>
        public static List<VarBind> Walk(SnmpClient c, Oid root, int limit, out bool truncated)
        {
            var list = new List<VarBind>();
            bool more = false;
            c.Walk(root, vb =>
            {
                // truncated becomes true only when a row beyond the limit actually arrives. With
                // limit 3 and exactly 3 rows under root, the walk ends on its own and truncated
                // stays false.
                if (list.Count >= limit) { more = true; return null; }
                list.Add(vb);
                // Returning the row's own OID tells the walk to carry on normally.
                return vb.Oid;
            });
            truncated = more;
            return list;
        }

        /// <summary>
        /// Walks OidCatalog.Essential, or OidCatalog.CompleteRoots without the Excluded branches, up
        /// to ReportLimit OIDs. progress gets the count so far after each row; false stops the walk.
        /// </summary>
        public static OidReport Build(SnmpClient c, bool complete, Func<int, bool> progress)
        {
            var r = new OidReport();
            Stopwatch sw = Stopwatch.StartNew();
            // Each root is walked separately, in catalog order, and its rows are appended to the
            // same list.
            foreach (string root in complete ? OidCatalog.CompleteRoots : OidCatalog.Essential)
            {
                c.Walk(Oid.Parse(root), vb =>
                {
                    Oid skip = OidCatalog.ExcludedRoot(vb.Oid);
                    // The walk goes on after the whole excluded branch, from its root plus the highest arc.
                    if (skip != null)
                    {
                        // For example, with the excluded root 1.3.6.1.2.1.4.21, the walk resumes
                        // after 1.3.6.1.2.1.4.21.4294967295, so the agent answers with the first
                        // OID past that whole branch. Rows inside the branch are not counted and
                        // never reach progress. Because the returned Oid is a new object,
                        // SnmpClient.Walk drops the rest of its current batch and sends a new
                        // request.
                        var after = new uint[skip.Length + 1];
                        Array.Copy(skip.Parts, after, skip.Length);
                        after[skip.Length] = uint.MaxValue;
                        return new Oid(after);
                    }
                    // The cap is checked before adding, so the report holds at most ReportLimit
                    // rows. Returning null ends this root, and the check after the walk skips the
                    // remaining roots.
                    if (r.All.Count >= ReportLimit) return null;
                    r.All.Add(vb);
                    // progress runs on the thread doing the walk, and the count it receives
                    // already includes this row.
                    if (!progress(r.All.Count)) { r.Cancelled = true; return null; }
                    return vb.Oid;
                });
                if (r.Cancelled || r.All.Count >= ReportLimit) break;
            }
            // The time covers every network round trip across all roots, including cancelled or
            // capped runs.
            r.Elapsed = sw.Elapsed;
            return r;
        }

        static string H(string s)
        {
            // & must be replaced first; otherwise the & in an already produced &lt; would become
            // &amp;lt;. Null becomes an empty string.
            return (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>A self-contained HTML page: the device, then one table per MIB module.</summary>
        public static string ToHtml(OidReport r, DeviceInfo dev, string target, byte[] logoPng)
        {
            // A Dictionary gives no ordering promise, so modules separately records each module
            // key in the order it first appears in the rows.
            var modules = new List<string>();
            var rows = new Dictionary<string, List<VarBind>>();
            foreach (VarBind vb in r.All)
            {
                string m = OidCatalog.ModuleOf(vb.Oid).ToString();
                if (!rows.ContainsKey(m)) { rows[m] = new List<VarBind>(); modules.Add(m); }
                rows[m].Add(vb);
            }

            var sb = new StringBuilder();
            // The page title uses sysName when the device has one and falls back to target.
            sb.Append("<!DOCTYPE html>\n<html lang=\"pt-BR\"><head><meta charset=\"utf-8\"><title>Relatório de OIDs - ")
              .Append(H(dev != null && dev.SysName.Length > 0 ? dev.SysName : target)).Append("</title>\n<style>")
              .Append("body{font-family:'Segoe UI',Arial,sans-serif;margin:24px;color:#1e293b;background:#f4f6fa}")
              .Append("h1{color:#16305e;margin:0}h2{color:#16305e;margin-top:28px;font-size:17px}")
              .Append("table{border-collapse:collapse;width:100%;background:#fff;font-size:12px}")
              .Append("th{background:#16305e;color:#fff;text-align:left;padding:6px}td{padding:4px 6px;border-bottom:1px solid #dae0e9;vertical-align:top}")
              .Append("td.oid{font-family:Consolas,monospace;white-space:nowrap}.muted{color:#64748b}.head{display:flex;gap:16px;align-items:center}")
              .Append("</style></head><body>\n<div class=\"head\">");
            if (logoPng != null)
                sb.Append("<img alt=\"logo\" width=\"64\" height=\"64\" src=\"data:image/png;base64,").Append(Convert.ToBase64String(logoPng)).Append("\">");
            sb.Append("<div><h1>Relatório de OIDs SNMP</h1><div class=\"muted\">Gerado pelo ObvoLin em ")
              .Append(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")).Append("</div></div></div>\n<table>");
            // Without a DeviceInfo, the summary shows only the address, the counts, the time and
            // the status.
            if (dev != null)
            {
                Info(sb, "Nome (sysName)", dev.SysName);
                Info(sb, "Modelo", dev.Model);
                Info(sb, "Fabricante", dev.VendorName);
                Info(sb, "Versão", dev.Version);
            }
            Info(sb, "Endereço", target);
            // "#,0" uses the current culture's group separator, so 12345 shows as "12,345" or
            // "12.345".
            Info(sb, "OIDs lidas", r.All.Count.ToString("#,0") + " em " + modules.Count + " módulo(s)");
            Info(sb, "Tempo", r.Elapsed.TotalSeconds.ToString("0.0") + " s");
            if (r.Cancelled) Info(sb, "Situação", "Cancelado pelo usuário: relatório parcial");
            sb.Append("</table>\n");

            foreach (string m in modules)
            {
                sb.Append("<h2>").Append(H(OidCatalog.ModuleTitle(m))).Append(" <span class=\"muted\">(").Append(rows[m].Count).Append(")</span></h2>\n")
                  .Append("<table><tr><th>OID</th><th>Objeto</th><th>Tipo</th><th>Valor</th><th>Sugestão Zabbix</th></tr>\n");
                foreach (VarBind vb in rows[m])
                {
                    string inst;
                    OidInfo o = OidCatalog.Lookup(vb.Oid, out inst);
                    // A scalar's only instance is ".0"; any other instance is a table row.
                    bool table = o != null ? !string.IsNullOrEmpty(inst) && inst != "0" : vb.Oid.Last != 0;
                    // Oid text is only digits and dots, so it is written without escaping.
                    sb.Append("<tr><td class=\"oid\">").Append(vb.Oid).Append("</td><td>");
                    if (o != null)
                        sb.Append("<b>").Append(H(o.Name + (string.IsNullOrEmpty(inst) ? "" : "." + inst))).Append("</b><br><span class=\"muted\">").Append(H(o.Description)).Append("</span>");
                    // SnmpType.Name returns fixed ASCII labels or a hex code, so it is written
                    // unescaped. The value and the Zabbix hint go through H.
                    sb.Append("</td><td>").Append(SnmpType.Name(vb.Type)).Append("</td><td>").Append(H(vb.ToDisplay()))
                      .Append("</td><td>").Append(H(OidCatalog.ZabbixHint(vb.Type, o != null ? o.Name : null, table))).Append("</td></tr>\n");
                }
                sb.Append("</table>\n");
            }
            sb.Append("</body></html>\n");
            return sb.ToString();
        }

        /// <summary>
        /// Writes one two-cell summary row with both the key and the value escaped.
        /// </summary>
        static void Info(StringBuilder sb, string k, string v)
        {
            sb.Append("<tr><th style=\"width:180px\">").Append(H(k)).Append("</th><td>").Append(H(v)).Append("</td></tr>\n");
        }
    }
}
