/*
 * Turns a ZabbixOptions value into the text of a Zabbix 6.0 template export in YAML. Build reads
 * the option flags and vendor and fills four working lists: template-level items, their triggers,
 * low-level discovery rules (each carrying item, trigger and graph prototypes), and user macros.
 * While doing so it records which named value maps were referenced. It then serializes everything
 * in a fixed order through the Write helpers, which all append to one StringBuilder via P for
 * indentation and Q for quoting. Identifiers come from Uuid, a hash of a scope and an element key,
 * so the same options produce the same identifiers each time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ObvoLin
{
    // Gera um template Zabbix (YAML, schema 6.0+) com descoberta de interfaces e alertas para
    // equipamentos de backbone/BH: CPU, memória, disco, temperatura, fontes, ventiladores,
    // módulos ópticos e BGP. Os OIDs são os padrões de cada fabricante.
    public static class ZabbixTemplate
    {
        /// <summary>
        /// Value maps keyed by the exact name that items refer to; each inner pair is {raw value,
        /// displayed text}. Build looks names up here when serializing, so any name added to
        /// usedMaps must exist as a key here or the lookup throws KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<string, string[][]> Valuemaps = new Dictionary<string, string[][]>
        {
            { "IF-MIB::ifOperStatus", new[] { new[]{"1","up"}, new[]{"2","down"}, new[]{"3","testing"}, new[]{"4","unknown"}, new[]{"5","dormant"}, new[]{"6","notPresent"}, new[]{"7","lowerLayerDown"} } },
            { "IF-MIB::ifAdminStatus", new[] { new[]{"1","up"}, new[]{"2","down"}, new[]{"3","testing"} } },
            { "BGP4-MIB::bgpPeerState", new[] { new[]{"1","idle"}, new[]{"2","connect"}, new[]{"3","active"}, new[]{"4","opensent"}, new[]{"5","openconfirm"}, new[]{"6","established"} } },
            { "Zabbix::SNMP availability", new[] { new[]{"0","indisponível"}, new[]{"1","disponível"}, new[]{"2","desconhecido"} } },
            { "MikroTik::PSU state", new[] { new[]{"0","falha / sem energia"}, new[]{"1","ok"} } },
            { "UFiber::ONU status", new[] { new[]{"1","online"}, new[]{"2","offline"} } },
        };

        /// <summary>
        /// Derives the template's technical name, which also serves as the host part of every
        /// trigger expression and as the scope of most generated UUIDs.
        /// </summary>
        public static string TechnicalName(string name)
        {
            // FormD splits accented letters into a base letter plus combining marks, so the marks
            // can be dropped below and the base letter kept; for example 'Ó' becomes 'O' plus a
            // mark.
            string n = name.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (char c in n)
            {
                // Skipping NonSpacingMark characters is what removes the accents split off by the
                // normalization.
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                // ASCII letters and digits, space, dot, hyphen and underscore pass through;
                // anything else, including non-ASCII letters that did not decompose, becomes '_'.
                // Example: "Roteador/BH Ótico" gives "Roteador_BH Otico".
                sb.Append(char.IsLetterOrDigit(c) && c < 128 ? c : (c == ' ' || c == '.' || c == '-' || c == '_' ? c : '_'));
            }
            // Trim drops leading and trailing spaces; if nothing remains, a fixed default name is
            // returned, so the result is never empty.
            string r = sb.ToString().Trim();
            return r.Length > 0 ? r : "ObvoLin SNMP";
        }

        /// <summary>
        /// Mutable holder for one trigger or trigger prototype; Expression must reference items as
        /// /&lt;technical name&gt;/&lt;key&gt;, which Build relies on to attach template-level
        /// triggers to their items.
        /// </summary>
        class Trigger
        {
            public string Expression;
            public string Name;
            /// <summary>
            /// WARNING applies when a caller sets no priority; the value is written unquoted as the
            /// YAML priority.
            /// </summary>
            public string Priority = "WARNING";
            /// <summary>
            /// Empty rather than null so WriteTrigger can test Length and skip the description
            /// line.
            /// </summary>
            public string Description = "";
        }

        /// <summary>
        /// One item or item prototype; WriteItem omits null fields, so leaving ValueType or Units
        /// null keeps the importer's defaults.
        /// </summary>
        class Item
        {
            public string Name;
            public string Oid;
            public string Key;
            public string Delay;
            public string ValueType;
            public string Units;
            public string Valuemap;
            public string Params;
            /// <summary>
            /// Only CALCULATED and INTERNAL items override this; for CALCULATED items Params holds
            /// the formula and Oid stays null.
            /// </summary>
            public string Type = "SNMP_AGENT";
            public readonly List<string[]> Preprocessing = new List<string[]>();   // {type, parameter}
            /// <summary>
            /// Pairs of {tag, value}; values may contain LLD macros such as {#IFNAME}.
            /// </summary>
            public readonly List<string[]> Tags = new List<string[]>();
        }

        /// <summary>
        /// A low-level discovery rule; its Key scopes its UUID and its lists become the prototypes
        /// written under it.
        /// </summary>
        class Rule
        {
            public string Name;
            public string Oid;
            public string Key;
            /// <summary>
            /// Default rediscovery interval; only the station and ONU rules set a shorter one.
            /// </summary>
            public string Delay = "1h";
            public readonly List<string[]> Filter = new List<string[]>();          // {macro, value, operator}
            public readonly List<Item> Items = new List<Item>();
            public readonly List<Trigger> Triggers = new List<Trigger>();
            public readonly List<string[]> Graphs = new List<string[]>();          // {name, keyIn, keyOut}
        }

        /// <summary>
        /// Collects every element into local lists first and serializes afterwards, because
        /// template-level triggers are written nested under the item they reference and macros must
        /// be de-duplicated before output.
        /// </summary>
        public static string Build(ZabbixOptions o)
        {
            // T goes into the template: field and into every trigger expression, so the two stay
            // identical and expressions resolve to this template.
            string T = TechnicalName(o.TemplateName);
            var items = new List<Item>();
            var triggers = new List<Trigger>();
            var rules = new List<Rule>();
            var macros = new List<string[]>();     // {name, value, description}
            // Names of value maps referenced by items, in insertion order; each entry becomes one
            // valuemaps block at the end.
            var usedMaps = new List<string>();

            // --- sistema (todos os equipamentos) ---
            if (o.System)
            {
                items.Add(Snmp("Nome do equipamento", "1.3.6.1.2.1.1.5.0", "system.name", "1h", "CHAR", null, "system"));
                items.Add(Snmp("Descrição do sistema", "1.3.6.1.2.1.1.1.0", "system.descr", "1h", "TEXT", null, "system"));
                items.Add(Snmp("Localização", "1.3.6.1.2.1.1.6.0", "system.location", "1h", "CHAR", null, "system"));
                // Uptime is polled at the general interval while the descriptive system items
                // refresh hourly.
                Item up = Snmp("Uptime", "1.3.6.1.2.1.1.3.0", "system.uptime", o.OtherDelay, "FLOAT", "uptime", "system");
                up.Preprocessing.Add(new[] { "MULTIPLIER", "0.01" });     // TimeTicks (1/100 s) -> segundos
                items.Add(up);
                // With the 0.01 multiplier a reading of 50000 ticks becomes 500 s, below 10m (600
                // s), so this trigger fires for a device that restarted about eight minutes
                // earlier.
                triggers.Add(new Trigger { Expression = "last(/" + T + "/system.uptime)<10m", Name = "Equipamento reiniciado (uptime menor que 10 minutos)", Priority = "WARNING" });
                // Internal item with no Oid, so WriteItem emits no snmp_oid; its map name is added
                // to usedMaps just below so the map is exported with it.
                Item av = new Item { Name = "Disponibilidade SNMP", Key = "zabbix[host,snmp,available]", Type = "INTERNAL", Delay = "1m", Valuemap = "Zabbix::SNMP availability" };
                av.Tags.Add(new[] { "component", "health" });
                items.Add(av);
                usedMaps.Add("Zabbix::SNMP availability");
                // max over the {$SNMP.TIMEOUT} window equals 0 only when every value in that
                // window was 0 (unavailable), so a single successful poll keeps it from firing.
                triggers.Add(new Trigger { Expression = "max(/" + T + "/zabbix[host,snmp,available],{$SNMP.TIMEOUT})=0", Name = "Sem resposta SNMP por {$SNMP.TIMEOUT}", Priority = "HIGH", Description = "Verifique conectividade, community e ACL de SNMP no equipamento." });
                // Default window for the trigger above; the macro can be overridden per host.
                macros.Add(new[] { "{$SNMP.TIMEOUT}", "5m", "Tempo sem resposta SNMP para alertar" });
            }

            // --- interfaces ---
            bool traffic = o.IfTraffic || o.IfUtil;
            // Traffic is forced on when only utilization is chosen, because the utilization
            // trigger compares the in and out traffic items with the speed item.
            if (traffic || o.IfStatus || o.IfErrors)
                rules.Add(InterfacesRule(o, T, traffic, macros, usedMaps));

            // --- saúde do hardware: CPU/memória/disco/temperatura/fontes/ventiladores ---
            if (o.Health)
            {
                // Exactly one health branch runs per vendor; vendors without a dedicated branch
                // fall to the generic HOST-RESOURCES-MIB rules in the final else.
                if (o.Vendor == Vendor.Huawei)
                    rules.Add(HealthRule(o, T, macros));
                else if (o.Vendor == Vendor.Ubiquiti)
                    UbiquitiHealthItems(o, T, items, triggers, macros);
                else if (o.Vendor == Vendor.Datacom)
                    rules.AddRange(DatacomHealthRules(o, T, macros));
                else if (o.Vendor == Vendor.Mimosa)
                {
                    // Template-level item: its trigger goes into the shared triggers list and is
                    // later matched to it by the key mimosa.temperature.
                    Item t = Comp("Temperatura interna", "1.3.6.1.4.1.43356.2.1.2.1.8.0", "mimosa.temperature", o.OtherDelay, "FLOAT", "°C", "temperature");
                    // The ×0.1 step turns a raw 452 into 45.2 °C.
                    t.Preprocessing.Add(new[] { "MULTIPLIER", "0.1" });
                    items.Add(t);
                    triggers.Add(new Trigger { Expression = "avg(/" + T + "/mimosa.temperature,5m)>{$TEMP.MAX}", Name = "Temperatura interna acima de {$TEMP.MAX} °C", Priority = "HIGH" });
                    macros.Add(new[] { "{$TEMP.MAX}", "70", "Temperatura máxima (°C)" });
                }
                else
                {
                    // Generic devices get per-core CPU and storage discovery; both add their
                    // threshold macros to the shared list.
                    rules.Add(CpuRule(o, T, macros));
                    rules.Add(StorageRule(o, T, macros));
                    // With UcdMemory on, RAM comes from these scalar items and StorageRule's
                    // filter drops RAM rows, so memory is not reported twice.
                    if (o.UcdMemory) UcdMemoryItems(o, T, items, triggers, macros);
                    // These sensor calls sit inside the generic branch, so they add to the CPU and
                    // storage rules rather than replace them.
                    if (o.Vendor == Vendor.MikroTik) rules.AddRange(MikroTikSensorRules(o, T, macros, usedMaps));
                    if (o.Vendor == Vendor.UFiber) rules.AddRange(UFiberSensorRules(o, T, macros, usedMaps));
                }
            }

            // Optics rules exist for three vendors only; for any other vendor the Optics option
            // adds nothing.
            if (o.Optics)
            {
                if (o.Vendor == Vendor.MikroTik) rules.Add(MikroTikOpticsRule(o, T, macros));
                else if (o.Vendor == Vendor.Huawei) rules.Add(OpticsRule(o, T, macros));
                else if (o.Vendor == Vendor.Datacom) rules.AddRange(DatacomOpticsRules(o, T, macros));
            }

            // BGP uses the standard BGP4-MIB peer table and is not restricted by vendor.
            if (o.Bgp)
                rules.Add(BgpRule(o, T, usedMaps));

            // --- rádios Ubiquiti / Mimosa ---
            if (o.Wireless && o.Vendor == Vendor.Ubiquiti) { rules.Add(UbiquitiLinkRule(o, T, macros)); rules.Add(UbiquitiStationRule(o, T, macros)); }
            // This wireless branch adds both template-level items and a discovery rule, so it
            // receives all four lists.
            if (o.Wireless && o.Vendor == Vendor.Mimosa) MimosaItems(o, T, items, triggers, rules, macros);

            // --- portas PON ---
            if (o.Pon && o.Vendor == Vendor.Datacom) rules.Add(DatacomPonRule(o, T, macros));
            // PON for this vendor adds a port rule and an ONU rule; for vendors other than these
            // two the Pon option adds nothing.
            if (o.Pon && o.Vendor == Vendor.UFiber) { rules.Add(UFiberPortRule(o, T)); rules.Add(UFiberOnuRule(o, T, macros, usedMaps)); }

            // --- OIDs próprios ---
            foreach (CustomOid c in o.Custom)
                items.Add(CustomItem(c, o));

            // --- serialização ---
            var y = new StringBuilder();
            // Serialization order is fixed: groups, then the template with its items, discovery
            // rules, tags, macros and value maps; the indentation widths are the YAML nesting
            // levels.
            P(y, 0, "zabbix_export:");
            P(y, 2, "version: '6.0'");
            P(y, 2, "groups:");
            // The group UUID is scoped by the literal "group" and the group name, not by the
            // template, so one group name yields one group UUID across templates.
            P(y, 4, "- uuid: " + Uuid("group", o.GroupName));
            P(y, 6, "name: " + Q(o.GroupName));
            P(y, 2, "templates:");
            // The template UUID depends only on T; renaming the template changes it and every
            // item, trigger, rule, graph and value map UUID, since all of them use T as scope.
            P(y, 4, "- uuid: " + Uuid(T, "template"));
            P(y, 6, "template: " + Q(T));
            // The visible name is the trimmed user name, falling back to T when that is blank; T
            // itself is never empty.
            P(y, 6, "name: " + Q(o.TemplateName.Trim().Length > 0 ? o.TemplateName.Trim() : T));
            if (o.Description.Length > 0) P(y, 6, "description: " + Q(o.Description));
            P(y, 6, "groups:");
            P(y, 8, "- name: " + Q(o.GroupName));

            // Template-level items only; prototypes are written inside their rules.
            if (items.Count > 0)
            {
                P(y, 6, "items:");
                foreach (Item it in items)
                {
                    WriteItem(y, 8, it, T);
                    // triggers do item (referenciados pela key na expression)
                    var ts = triggers.Where(t => t.Expression.Contains("/" + T + "/" + it.Key + ")") || t.Expression.Contains("/" + T + "/" + it.Key + ",")).ToList();
                    if (ts.Count > 0)
                    {
                        P(y, 10, "triggers:");
                        foreach (Trigger t in ts) WriteTrigger(y, 12, t, T);
                    }
                }
            }

            if (rules.Count > 0)
            {
                P(y, 6, "discovery_rules:");
                foreach (Rule r in rules) WriteRule(y, 8, r, T);
            }

            P(y, 6, "tags:");
            P(y, 8, "- tag: " + Q("class"));
            P(y, 10, "value: " + Q("network"));
            P(y, 8, "- tag: " + Q("target"));
            P(y, 10, "value: " + Q("obvolin"));

            // Macros can repeat: the radio link and station rules both add {$WIFI.SIGNAL.MIN}, and
            // the same name may be added by more than one builder in a run.
            if (macros.Count > 0)
            {
                P(y, 6, "macros:");
                // seen keeps the first occurrence of each macro name, so the value and description
                // added earliest in Build win.
                var seen = new HashSet<string>();
                foreach (string[] m in macros)
                {
                    // HashSet.Add returns false for a name already emitted, which skips the
                    // repeat.
                    if (!seen.Add(m[0])) continue;
                    P(y, 8, "- macro: " + Q(m[0]));
                    P(y, 10, "value: " + Q(m[1]));
                    P(y, 10, "description: " + Q(m[2]));
                }
            }

            // Each usedMaps entry produces one valuemaps block; the second builder that uses the
            // PSU state map checks Contains before adding it.
            if (usedMaps.Count > 0)
            {
                P(y, 6, "valuemaps:");
                foreach (string vmname in usedMaps)
                {
                    // Value map UUIDs are scoped by T and prefixed with "valuemap:", so their hash
                    // input differs from that of items, triggers, rules and graphs built from the
                    // same text.
                    P(y, 8, "- uuid: " + Uuid(T, "valuemap:" + vmname));
                    P(y, 10, "name: " + Q(vmname));
                    P(y, 10, "mappings:");
                    // Looked up by exact name; a name missing from Valuemaps throws here.
                    foreach (string[] kv in Valuemaps[vmname])
                    {
                        P(y, 12, "- value: " + Q(kv[0]));
                        P(y, 14, "newvalue: " + Q(kv[1]));
                    }
                }
            }

            // The result uses '\n' line endings throughout, since P appends that character.
            return y.ToString();
        }

        // ================= Regras (LLD) =================

        static Rule InterfacesRule(ZabbixOptions o, string T, bool traffic, List<string[]> macros, List<string> usedMaps)
        {
            // The discovery OID pairs each LLD macro with the table column that fills it; each
            // discovered row's index becomes {#SNMPINDEX} in the prototypes.
            var r = new Rule
            {
                Name = "Interfaces de rede",
                Key = "net.if.discovery",
                Oid = "discovery[{#IFNAME},1.3.6.1.2.1.31.1.1.1.1,{#IFALIAS},1.3.6.1.2.1.31.1.1.1.18,{#IFDESCR},1.3.6.1.2.1.2.2.1.2,{#IFADMINSTATUS},1.3.6.1.2.1.2.2.1.7,{#IFTYPE},1.3.6.1.2.1.2.2.1.3]"
            };
            // These filters have an empty operator, which WriteRule leaves out so the default
            // match applies; all conditions are combined with AND. Here .+ keeps interfaces with a
            // non-empty alias.
            if (o.IfOnlyWithDescription) r.Filter.Add(new[] { "{#IFALIAS}", ".+", "" });
            // ^1$ keeps rows whose admin status value is exactly 1, which the ifAdminStatus map
            // shows as up.
            if (o.IfOnlyAdminUp) r.Filter.Add(new[] { "{#IFADMINSTATUS}", "^1$", "" });
            // NOT_MATCHES_REGEX drops names starting with any listed prefix, for example
            // InLoopBack0.
            if (o.IfSkipVirtual) r.Filter.Add(new[] { "{#IFNAME}", "^(NULL|InLoopBack|Virtual-Template|Console)", "NOT_MATCHES_REGEX" });

            // UseHC switches to the 64-bit HC octet columns and ifHighSpeed; the keys carry the
            // column name, so the two modes produce different item keys and UUIDs.
            string inCol = o.UseHC ? "1.3.6.1.2.1.31.1.1.1.6" : "1.3.6.1.2.1.2.2.1.10";
            string outCol = o.UseHC ? "1.3.6.1.2.1.31.1.1.1.10" : "1.3.6.1.2.1.2.2.1.16";
            string kin = "net.if.in[" + (o.UseHC ? "ifHCInOctets" : "ifInOctets") + ".{#SNMPINDEX}]";
            string kout = "net.if.out[" + (o.UseHC ? "ifHCOutOctets" : "ifOutOctets") + ".{#SNMPINDEX}]";
            string speedKey = o.UseHC ? "net.if.speed[ifHighSpeed.{#SNMPINDEX}]" : "net.if.speed[ifSpeed.{#SNMPINDEX}]";

            if (traffic)
            {
                Item i1 = IfItem("{#IFNAME} [{#IFALIAS}]: Entrada", inCol, kin, o.TrafficDelay, "FLOAT", "bps");
                // CHANGE_PER_SECOND turns the cumulative octet counter into octets per second and
                // the ×8 makes bits per second: a counter rising by 1,250,000 over 10 s gives
                // 125,000 octets/s, then 1,000,000 bps.
                i1.Preprocessing.Add(new[] { "CHANGE_PER_SECOND", "" });
                i1.Preprocessing.Add(new[] { "MULTIPLIER", "8" });
                r.Items.Add(i1);
                Item i2 = IfItem("{#IFNAME} [{#IFALIAS}]: Saída", outCol, kout, o.TrafficDelay, "FLOAT", "bps");
                i2.Preprocessing.Add(new[] { "CHANGE_PER_SECOND", "" });
                i2.Preprocessing.Add(new[] { "MULTIPLIER", "8" });
                r.Items.Add(i2);
                // Graph entries are {name, first key, second key}; WriteRule draws the first as a
                // gradient line and the second as a bold line.
                r.Graphs.Add(new[] { "{#IFNAME} [{#IFALIAS}]: Tráfego", kin, kout });
            }
            if (o.IfStatus)
            {
                // Status items keep the default value type and show text through their value maps,
                // which are added to usedMaps just below.
                Item i3 = IfItem("{#IFNAME} [{#IFALIAS}]: Status operacional", "1.3.6.1.2.1.2.2.1.8", "net.if.status[ifOperStatus.{#SNMPINDEX}]", o.StatusDelay, null, null);
                i3.Valuemap = "IF-MIB::ifOperStatus";
                r.Items.Add(i3);
                Item i4 = IfItem("{#IFNAME} [{#IFALIAS}]: Status administrativo", "1.3.6.1.2.1.2.2.1.7", "net.if.adminstatus[ifAdminStatus.{#SNMPINDEX}]", o.StatusDelay, null, null);
                i4.Valuemap = "IF-MIB::ifAdminStatus";
                r.Items.Add(i4);
                usedMaps.Add("IF-MIB::ifOperStatus");
                usedMaps.Add("IF-MIB::ifAdminStatus");
                // Fires only when admin status is 1 and operational status is 2, so ports disabled
                // on purpose do not alert.
                r.Triggers.Add(new Trigger { Expression = "last(/" + T + "/net.if.status[ifOperStatus.{#SNMPINDEX}])=2 and last(/" + T + "/net.if.adminstatus[ifAdminStatus.{#SNMPINDEX}])=1", Name = "{#IFNAME} [{#IFALIAS}]: link down", Priority = "AVERAGE", Description = "Interface habilitada (admin up) com status operacional down." });
            }
            if (o.IfErrors)
            {
                string[][] ec = {
                    new[]{"Erros na entrada","1.3.6.1.2.1.2.2.1.14","net.if.in.errors[ifInErrors.{#SNMPINDEX}]"},
                    new[]{"Erros na saída","1.3.6.1.2.1.2.2.1.20","net.if.out.errors[ifOutErrors.{#SNMPINDEX}]"},
                    new[]{"Descartes na entrada","1.3.6.1.2.1.2.2.1.13","net.if.in.discards[ifInDiscards.{#SNMPINDEX}]"},
                    new[]{"Descartes na saída","1.3.6.1.2.1.2.2.1.19","net.if.out.discards[ifOutDiscards.{#SNMPINDEX}]"}
                };
                foreach (string[] c in ec)
                {
                    // Errors and discards are counters turned into per-second rates without the ×8
                    // used for octets.
                    Item ie = IfItem("{#IFNAME} [{#IFALIAS}]: " + c[0], c[1], c[2], o.OtherDelay, "FLOAT", "/s");
                    ie.Preprocessing.Add(new[] { "CHANGE_PER_SECOND", "" });
                    r.Items.Add(ie);
                }
                // min over 5m above the threshold means every sample in those 5 minutes exceeded
                // it; with the default 2, a burst of 10 errors/s followed by 0 does not fire.
                r.Triggers.Add(new Trigger { Expression = "min(/" + T + "/net.if.in.errors[ifInErrors.{#SNMPINDEX}],5m)>{$IF.ERRORS.WARN} or min(/" + T + "/net.if.out.errors[ifOutErrors.{#SNMPINDEX}],5m)>{$IF.ERRORS.WARN}", Name = "{#IFNAME} [{#IFALIAS}]: taxa de erros alta", Description = "Erros por segundo acima de {$IF.ERRORS.WARN} durante 5 minutos (fibra suja, SFP ou cabo com defeito)." });
                macros.Add(new[] { "{$IF.ERRORS.WARN}", "2", "Erros por segundo para alertar" });
            }
            if (o.IfUtil)
            {
                // Speed uses the default value type and unit bps; ifSpeed is already in bit/s,
                // while ifHighSpeed needs the multiplier below.
                Item iu = IfItem("{#IFNAME} [{#IFALIAS}]: Velocidade", o.UseHC ? "1.3.6.1.2.1.31.1.1.1.15" : "1.3.6.1.2.1.2.2.1.5", speedKey, "1h", null, "bps");
                if (o.UseHC) iu.Preprocessing.Add(new[] { "MULTIPLIER", "1000000" });    // ifHighSpeed vem em Mbps
                r.Items.Add(iu);
                // Threshold in bit/s computed at evaluation time: with UtilMax 80 and a speed of
                // 1,000,000,000, maxUtil is 0.8 × 1e9 = 800,000,000 bps.
                string maxUtil = "({$IF.UTIL.MAX}/100)*last(/" + T + "/" + speedKey + ")";
                // Requires either direction above maxUtil for all 15 minutes; the speed>0 clause
                // stops interfaces reporting zero speed from firing on any traffic, since maxUtil
                // would then be 0.
                r.Triggers.Add(new Trigger { Expression = "(min(/" + T + "/" + kin + ",15m)>" + maxUtil + " or min(/" + T + "/" + kout + ",15m)>" + maxUtil + ") and last(/" + T + "/" + speedKey + ")>0", Name = "{#IFNAME} [{#IFALIAS}]: utilização acima de {$IF.UTIL.MAX}%", Description = "Tráfego de entrada ou saída acima do limite por 15 minutos." });
                // The macro's default is UtilMax as given in the options.
                macros.Add(new[] { "{$IF.UTIL.MAX}", o.UtilMax.ToString(), "Utilização máxima da interface (%)" });
            }
            return r;
        }

        /// <summary>
        /// One rule over entity name and a memory column; the filter keeps rows whose memory value
        /// is a positive integer, for example "512" passes and "0" does not.
        /// </summary>
        static Rule HealthRule(ZabbixOptions o, string T, List<string[]> macros)
        {
            var r = new Rule
            {
                Name = "Huawei - Placas (CPU, memória, temperatura)",
                Key = "hw.entity.discovery",
                Oid = "discovery[{#ENT_NAME},1.3.6.1.2.1.47.1.1.1.1.7,{#ENT_MEM},1.3.6.1.4.1.2011.5.25.31.1.1.1.1.7]"
            };
            // só componentes físicos que possuem memória (placas)
            r.Filter.Add(new[] { "{#ENT_MEM}", "^[1-9][0-9]*$", "" });
            // CPU, memory and temperature are read from columns of one vendor table at the
            // discovered index, with no scaling.
            r.Items.Add(Comp("{#ENT_NAME}: CPU", "1.3.6.1.4.1.2011.5.25.31.1.1.1.1.5.{#SNMPINDEX}", "hw.cpu[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "%", "cpu"));
            r.Items.Add(Comp("{#ENT_NAME}: Memória", "1.3.6.1.4.1.2011.5.25.31.1.1.1.1.7.{#SNMPINDEX}", "hw.memory[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "%", "memory"));
            r.Items.Add(Comp("{#ENT_NAME}: Temperatura", "1.3.6.1.4.1.2011.5.25.31.1.1.1.1.11.{#SNMPINDEX}", "hw.temperature[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "°C", "temperature"));
            // Thresholds come from three macros whose defaults are added at the end of this
            // method; CPU and memory use min over 5m (sustained), temperature uses the 5-minute
            // average.
            r.Triggers.Add(new Trigger { Expression = "min(/" + T + "/hw.cpu[{#SNMPINDEX}],5m)>{$CPU.UTIL.CRIT}", Name = "{#ENT_NAME}: CPU acima de {$CPU.UTIL.CRIT}%", Priority = "WARNING" });
            r.Triggers.Add(new Trigger { Expression = "min(/" + T + "/hw.memory[{#SNMPINDEX}],5m)>{$MEMORY.UTIL.MAX}", Name = "{#ENT_NAME}: memória acima de {$MEMORY.UTIL.MAX}%", Priority = "AVERAGE" });
            r.Triggers.Add(new Trigger { Expression = "avg(/" + T + "/hw.temperature[{#SNMPINDEX}],5m)>{$TEMP.MAX}", Name = "{#ENT_NAME}: temperatura acima de {$TEMP.MAX} °C", Priority = "HIGH" });
            // The graph draws CPU and memory together; both are percentages.
            r.Graphs.Add(new[] { "{#ENT_NAME}: CPU e memória", "hw.cpu[{#SNMPINDEX}]", "hw.memory[{#SNMPINDEX}]" });
            macros.Add(new[] { "{$CPU.UTIL.CRIT}", "90", "CPU máxima (%)" });
            macros.Add(new[] { "{$MEMORY.UTIL.MAX}", "90", "Memória máxima (%)" });
            macros.Add(new[] { "{$TEMP.MAX}", "70", "Temperatura máxima das placas (°C)" });
            return r;
        }

        /// <summary>
        /// Builds Rx and Tx power plus SFP temperature prototypes for optical modules, with one
        /// low-Rx trigger and a power graph.
        /// </summary>
        static Rule OpticsRule(ZabbixOptions o, string T, List<string[]> macros)
        {
            var r = new Rule
            {
                Name = "Huawei - Módulos ópticos",
                Key = "hw.optic.discovery",
                Oid = "discovery[{#OPT_RX},1.3.6.1.4.1.2011.5.25.31.1.1.3.1.8,{#ENT_NAME},1.3.6.1.2.1.47.1.1.1.1.7]"
            };
            // Both filters must match, so a row is kept only when its Rx value is an integer not
            // in the excluded list: "-523" is kept, while "0" and "N/A" are dropped.
            r.Filter.Add(new[] { "{#OPT_RX}", "^-?[0-9]+$", "" });
            r.Filter.Add(new[] { "{#OPT_RX}", "^(-1|0|65535|2147483647|-2147483648)$", "NOT_MATCHES_REGEX" });
            string[][] op = {
                new[]{"Potência Rx","1.3.6.1.4.1.2011.5.25.31.1.1.3.1.8.{#SNMPINDEX}","hw.optic.rx[{#SNMPINDEX}]"},
                new[]{"Potência Tx","1.3.6.1.4.1.2011.5.25.31.1.1.3.1.9.{#SNMPINDEX}","hw.optic.tx[{#SNMPINDEX}]"}
            };
            foreach (string[] c in op)
            {
                Item i = Comp("{#ENT_NAME}: " + c[0], c[1], c[2], o.OtherDelay, "FLOAT", "dBm", "optic");
                // OpticMicroWatt selects how raw power is scaled. The JavaScript step treats the
                // value as microwatts: 500 becomes 0.5 mW and 10·log10(0.5) ≈ -3.01 dBm, with
                // non-positive readings mapped to -40. Otherwise ×0.01 turns -523 into -5.23 dBm.
                if (o.OpticMicroWatt)
                    i.Preprocessing.Add(new[] { "JAVASCRIPT", "return value > 0 ? 10 * Math.log(value / 1000) / Math.LN10 : -40;" });
                else
                    i.Preprocessing.Add(new[] { "MULTIPLIER", "0.01" });
                r.Items.Add(i);
            }
            // SFP temperature is stored unscaled.
            r.Items.Add(Comp("{#ENT_NAME}: Temperatura do SFP", "1.3.6.1.4.1.2011.5.25.31.1.1.3.1.5.{#SNMPINDEX}", "hw.optic.temperature[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "°C", "optic"));
            // max over 10m below the minimum means Rx stayed low for all 10 minutes.
            r.Triggers.Add(new Trigger { Expression = "max(/" + T + "/hw.optic.rx[{#SNMPINDEX}],10m)<{$OPTIC.RX.MIN}", Name = "{#ENT_NAME}: potência Rx abaixo de {$OPTIC.RX.MIN} dBm", Priority = "AVERAGE", Description = "Sinal óptico recebido baixo: verifique fibra, conectores e o equipamento remoto." });
            r.Graphs.Add(new[] { "{#ENT_NAME}: Potência óptica", "hw.optic.rx[{#SNMPINDEX}]", "hw.optic.tx[{#SNMPINDEX}]" });
            // The Rx threshold default is taken from OpticRxMin.
            macros.Add(new[] { "{$OPTIC.RX.MIN}", o.OpticRxMin.ToString(), "Potência Rx mínima (dBm)" });
            return r;
        }

        /// <summary>
        /// Discovers one row per processor in HOST-RESOURCES-MIB's load column and alerts per core.
        /// </summary>
        static Rule CpuRule(ZabbixOptions o, string T, List<string[]> macros)
        {
            var r = new Rule { Name = "CPU (HOST-RESOURCES-MIB)", Key = "hr.cpu.discovery", Oid = "discovery[{#CPU_LOAD},1.3.6.1.2.1.25.3.3.1.2]" };
            r.Items.Add(Comp("CPU núcleo {#SNMPINDEX}: uso", "1.3.6.1.2.1.25.3.3.1.2.{#SNMPINDEX}", "hr.cpu.load[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "%", "cpu"));
            // Fires when a core stays above {$CPU.UTIL.CRIT} for 5 minutes; the macro default is
            // 90.
            r.Triggers.Add(new Trigger { Expression = "min(/" + T + "/hr.cpu.load[{#SNMPINDEX}],5m)>{$CPU.UTIL.CRIT}", Name = "CPU núcleo {#SNMPINDEX} acima de {$CPU.UTIL.CRIT}% por 5 minutos", Priority = "WARNING" });
            macros.Add(new[] { "{$CPU.UTIL.CRIT}", "90", "CPU máxima (%)" });
            return r;
        }

        /// <summary>
        /// Storage discovery over HOST-RESOURCES-MIB; used and size are multiplied by the
        /// allocation unit to get bytes, and a calculated item derives the percentage.
        /// </summary>
        static Rule StorageRule(ZabbixOptions o, string T, List<string[]> macros)
        {
            var r = new Rule { Name = "Memória e disco (HOST-RESOURCES-MIB)", Key = "hr.storage.discovery", Oid = "discovery[{#STORAGE_DESCR},1.3.6.1.2.1.25.2.3.1.3,{#STORAGE_TYPE},1.3.6.1.2.1.25.2.3.1.2,{#ALLOC_UNITS},1.3.6.1.2.1.25.2.3.1.4]" };
            // End-anchored pattern on the storage type that accepts either the numeric OID form or
            // the symbolic name. With UcdMemory the RAM type is left out because UcdMemoryItems
            // covers memory.
            r.Filter.Add(new[] { "{#STORAGE_TYPE}", o.UcdMemory ? @"(25\.2\.1\.4|hrStorageFixedDisk)$" : @"(25\.2\.1\.2|25\.2\.1\.4|hrStorageRam|hrStorageFixedDisk)$", "" });
            Item used = Comp("{#STORAGE_DESCR}: usado", "1.3.6.1.2.1.25.2.3.1.6.{#SNMPINDEX}", "hr.storage.used[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "B", "storage");
            // The multiplier parameter is an LLD macro resolved per discovered row: 250,000 used
            // units with {#ALLOC_UNITS} 4096 become 1,024,000,000 B.
            used.Preprocessing.Add(new[] { "MULTIPLIER", "{#ALLOC_UNITS}" });
            Item size = Comp("{#STORAGE_DESCR}: tamanho", "1.3.6.1.2.1.25.2.3.1.5.{#SNMPINDEX}", "hr.storage.size[{#SNMPINDEX}]", "1h", "FLOAT", "B", "storage");
            size.Preprocessing.Add(new[] { "MULTIPLIER", "{#ALLOC_UNITS}" });
            // Calculated item: //key refers to the same host, so it divides scaled used by scaled
            // size, e.g. 512 MB of 1024 MB gives 50%.
            var util = new Item { Name = "{#STORAGE_DESCR}: utilização", Type = "CALCULATED", Key = "hr.storage.util[{#SNMPINDEX}]", Params = "last(//hr.storage.used[{#SNMPINDEX}])/last(//hr.storage.size[{#SNMPINDEX}])*100", Delay = o.OtherDelay, ValueType = "FLOAT", Units = "%" };
            util.Tags.Add(new[] { "component", "storage" });
            r.Items.Add(used); r.Items.Add(size); r.Items.Add(util);
            // The trigger uses the calculated percentage, not the raw counters.
            r.Triggers.Add(new Trigger { Expression = "min(/" + T + "/hr.storage.util[{#SNMPINDEX}],5m)>{$STORAGE.UTIL.MAX}", Name = "{#STORAGE_DESCR}: uso acima de {$STORAGE.UTIL.MAX}%", Priority = "AVERAGE" });
            macros.Add(new[] { "{$STORAGE.UTIL.MAX}", "90", "Uso máximo de memória/disco (%)" });
            return r;
        }

        /// <summary>
        /// Three rules read the same sensor table and split it by the unit column, so each sensor
        /// row lands in at most one of them; keys differ per rule so UUIDs do not clash.
        /// </summary>
        static List<Rule> MikroTikSensorRules(ZabbixOptions o, string T, List<string[]> macros, List<string> usedMaps)
        {
            var rules = new List<Rule>();

            var temp = new Rule { Name = "MikroTik - Temperaturas", Key = "mtxr.temp.discovery", Oid = "discovery[{#SENSOR_NAME},1.3.6.1.4.1.14988.1.1.3.100.1.2,{#SENSOR_UNIT},1.3.6.1.4.1.14988.1.1.3.100.1.4]" };
            temp.Filter.Add(new[] { "{#SENSOR_UNIT}", "^1$", "" }); // 1 = celsius
            temp.Items.Add(Comp("{#SENSOR_NAME}", "1.3.6.1.4.1.14988.1.1.3.100.1.3.{#SNMPINDEX}", "mtxr.temp[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "°C", "temperature"));
            temp.Triggers.Add(new Trigger { Expression = "avg(/" + T + "/mtxr.temp[{#SNMPINDEX}],5m)>{$TEMP.MAX}", Name = "{#SENSOR_NAME} acima de {$TEMP.MAX} °C", Priority = "HIGH" });
            macros.Add(new[] { "{$TEMP.MAX}", "70", "Temperatura máxima (°C)" });
            rules.Add(temp);

            var fan = new Rule { Name = "MikroTik - Ventiladores", Key = "mtxr.fan.discovery", Oid = "discovery[{#SENSOR_NAME},1.3.6.1.4.1.14988.1.1.3.100.1.2,{#SENSOR_UNIT},1.3.6.1.4.1.14988.1.1.3.100.1.4]" };
            fan.Filter.Add(new[] { "{#SENSOR_UNIT}", "^2$", "" }); // 2 = rpm
            fan.Items.Add(Comp("{#SENSOR_NAME}", "1.3.6.1.4.1.14988.1.1.3.100.1.3.{#SNMPINDEX}", "mtxr.fan[{#SNMPINDEX}]", o.OtherDelay, null, "rpm", "fan"));
            rules.Add(fan);

            var psu = new Rule { Name = "MikroTik - Fontes", Key = "mtxr.psu.discovery", Oid = "discovery[{#SENSOR_NAME},1.3.6.1.4.1.14988.1.1.3.100.1.2,{#SENSOR_UNIT},1.3.6.1.4.1.14988.1.1.3.100.1.4]" };
            psu.Filter.Add(new[] { "{#SENSOR_UNIT}", "^6$", "" }); // 6 = psu
            // Both conditions are ANDed, so a row needs unit 6 and a name starting with "psu".
            psu.Filter.Add(new[] { "{#SENSOR_NAME}", "^psu", "" });
            // PSU state uses the status interval and the value map added just below.
            Item pi = Comp("{#SENSOR_NAME}", "1.3.6.1.4.1.14988.1.1.3.100.1.3.{#SNMPINDEX}", "mtxr.psu[{#SNMPINDEX}]", o.StatusDelay, null, null, "power");
            pi.Valuemap = "MikroTik::PSU state";
            psu.Items.Add(pi);
            // Only the value 0 fires; any other value counts as working.
            psu.Triggers.Add(new Trigger { Expression = "last(/" + T + "/mtxr.psu[{#SNMPINDEX}])=0", Name = "Fonte {#SENSOR_NAME} com falha ou sem energia", Priority = "HIGH" });
            usedMaps.Add("MikroTik::PSU state");
            rules.Add(psu);

            return rules;
        }

        /// <summary>
        /// Optical module discovery by name and Rx column; rows with a non-integer or zero Rx are
        /// excluded.
        /// </summary>
        static Rule MikroTikOpticsRule(ZabbixOptions o, string T, List<string[]> macros)
        {
            var r = new Rule { Name = "MikroTik - Módulos ópticos", Key = "mtxr.optic.discovery", Oid = "discovery[{#OPT_NAME},1.3.6.1.4.1.14988.1.1.19.1.1.2,{#OPT_RX},1.3.6.1.4.1.14988.1.1.19.1.1.10]" };
            r.Filter.Add(new[] { "{#OPT_RX}", "^-?[0-9]+$", "" });
            r.Filter.Add(new[] { "{#OPT_RX}", "^0$", "NOT_MATCHES_REGEX" });
            string[][] op = {
                new[]{"Potência Rx","1.3.6.1.4.1.14988.1.1.19.1.1.10.{#SNMPINDEX}","mtxr.optic.rx[{#SNMPINDEX}]"},
                new[]{"Potência Tx","1.3.6.1.4.1.14988.1.1.19.1.1.9.{#SNMPINDEX}","mtxr.optic.tx[{#SNMPINDEX}]"}
            };
            foreach (string[] c in op)
            {
                Item i = Comp("{#OPT_NAME}: " + c[0], c[1], c[2], o.OtherDelay, "FLOAT", "dBm", "optic");
                // Raw power is ×0.001, so -5230 becomes -5.23 dBm.
                i.Preprocessing.Add(new[] { "MULTIPLIER", "0.001" });
                r.Items.Add(i);
            }
            r.Items.Add(Comp("{#OPT_NAME}: Temperatura do SFP", "1.3.6.1.4.1.14988.1.1.19.1.1.6.{#SNMPINDEX}", "mtxr.optic.temperature[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "°C", "optic"));
            // Voltage is also ×0.001, e.g. 3300 becomes 3.3 V; temperature above is left unscaled.
            Item vol = Comp("{#OPT_NAME}: Tensão do SFP", "1.3.6.1.4.1.14988.1.1.19.1.1.7.{#SNMPINDEX}", "mtxr.optic.voltage[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "V", "optic");
            vol.Preprocessing.Add(new[] { "MULTIPLIER", "0.001" });
            r.Items.Add(vol);
            r.Triggers.Add(new Trigger { Expression = "max(/" + T + "/mtxr.optic.rx[{#SNMPINDEX}],10m)<{$OPTIC.RX.MIN}", Name = "{#OPT_NAME}: potência Rx abaixo de {$OPTIC.RX.MIN} dBm", Priority = "AVERAGE", Description = "Sinal óptico recebido baixo: verifique fibra, conectores e o equipamento remoto." });
            r.Graphs.Add(new[] { "{#OPT_NAME}: Potência óptica", "mtxr.optic.rx[{#SNMPINDEX}]", "mtxr.optic.tx[{#SNMPINDEX}]" });
            macros.Add(new[] { "{$OPTIC.RX.MIN}", o.OpticRxMin.ToString(), "Potência Rx mínima (dBm)" });
            return r;
        }

        /// <summary>
        /// Adds template-level memory and load items plus one trigger to Build's shared lists
        /// instead of returning a rule.
        /// </summary>
        static void UbiquitiHealthItems(ZabbixOptions o, string T, List<Item> items, List<Trigger> triggers, List<string[]> macros)
        {
            string[][] c = {
                new[]{"Memória total","1.3.6.1.4.1.10002.1.1.1.1.1.0","ubnt.mem.total","1h"},
                new[]{"Memória livre","1.3.6.1.4.1.10002.1.1.1.1.2.0","ubnt.mem.free",o.OtherDelay},
                new[]{"Memória em buffers","1.3.6.1.4.1.10002.1.1.1.1.3.0","ubnt.mem.buffer",o.OtherDelay},
                new[]{"Memória em cache","1.3.6.1.4.1.10002.1.1.1.1.4.0","ubnt.mem.cache",o.OtherDelay}
            };
            foreach (string[] m in c)
            {
                Item i = Comp(m[0], m[1], m[2], m[3], "FLOAT", "B", "memory");
                // Values are multiplied by 1024, turning kilobytes into bytes.
                i.Preprocessing.Add(new[] { "MULTIPLIER", "1024" });
                items.Add(i);
            }
            // Used memory excludes buffers and cache: total 65536, free 16384, buffers 4096, cache
            // 12288 give (65536−16384−4096−12288)/65536×100 = 50%. The ratio is the same before or
            // after the ×1024 step.
            var util = new Item { Name = "Memória: utilização", Type = "CALCULATED", Key = "ubnt.mem.util", Params = "(last(//ubnt.mem.total)-last(//ubnt.mem.free)-last(//ubnt.mem.buffer)-last(//ubnt.mem.cache))/last(//ubnt.mem.total)*100", Delay = o.OtherDelay, ValueType = "FLOAT", Units = "%" };
            util.Tags.Add(new[] { "component", "memory" });
            items.Add(util);
            // Matched to the calculated item by its key ubnt.mem.util in Build.
            triggers.Add(new Trigger { Expression = "min(/" + T + "/ubnt.mem.util,5m)>{$MEMORY.UTIL.MAX}", Name = "Memória acima de {$MEMORY.UTIL.MAX}%", Priority = "AVERAGE" });
            // Load is ×0.01, so 125 reads as 1.25; units are empty.
            Item load = Comp("Carga média (1 min)", "1.3.6.1.4.1.10002.1.1.1.4.2.1.3.1", "ubnt.load.1", o.OtherDelay, "FLOAT", "", "cpu");
            load.Preprocessing.Add(new[] { "MULTIPLIER", "0.01" });
            items.Add(load);
            macros.Add(new[] { "{$MEMORY.UTIL.MAX}", "90", "Memória máxima (%)" });
        }

        /// <summary>
        /// Radio link discovery; each row is {label, column, key, value type, units}, and the
        /// column and key get the discovered index appended.
        /// </summary>
        static Rule UbiquitiLinkRule(ZabbixOptions o, string T, List<string[]> macros)
        {
            var r = new Rule { Name = "Ubiquiti - Enlace de rádio", Key = "ubnt.wl.discovery", Oid = "discovery[{#SSID},1.3.6.1.4.1.41112.1.4.5.1.2]" };
            var items = new List<string[]> {
                new[]{"Sinal","1.3.6.1.4.1.41112.1.4.5.1.5","ubnt.wl.signal","FLOAT","dBm"},
                new[]{"Ruído","1.3.6.1.4.1.41112.1.4.5.1.8","ubnt.wl.noise","FLOAT","dBm"},
                new[]{"Taxa de transmissão","1.3.6.1.4.1.41112.1.4.5.1.9","ubnt.wl.txrate","FLOAT","bps"},
                new[]{"Taxa de recepção","1.3.6.1.4.1.41112.1.4.5.1.10","ubnt.wl.rxrate","FLOAT","bps"},
                new[]{"Estações conectadas","1.3.6.1.4.1.41112.1.4.5.1.15","ubnt.wl.stations",null,""},
                new[]{"Frequência","1.3.6.1.4.1.41112.1.4.1.1.4","ubnt.radio.freq",null,"MHz"},
            };
            // airMAX qualidade/capacidade (.41112.1.4.6) e CCQ (.41112.1.4.5)
            // sumiram do firmware 8.x.
            if (!o.AirOs8)
            {
                // These three columns are guarded by the same flag as the CCQ trigger, airMAX
                // graph and {$WIFI.CCQ.MIN} macro below, so no trigger or graph names a key that
                // was not created.
                items.Add(new[] { "CCQ", "1.3.6.1.4.1.41112.1.4.5.1.7", "ubnt.wl.ccq", "FLOAT", "%" });
                items.Add(new[] { "airMAX qualidade", "1.3.6.1.4.1.41112.1.4.6.1.3", "ubnt.airmax.quality", "FLOAT", "%" });
                items.Add(new[] { "airMAX capacidade", "1.3.6.1.4.1.41112.1.4.6.1.4", "ubnt.airmax.capacity", "FLOAT", "%" });
            }
            // Frequency is polled hourly and every other column at the status interval; a null
            // value type leaves the default.
            foreach (string[] c in items)
                r.Items.Add(Comp("{#SSID}: " + c[0], c[1] + ".{#SNMPINDEX}", c[2] + "[{#SNMPINDEX}]", c[2] == "ubnt.radio.freq" ? "1h" : o.StatusDelay, c[3], c[4], "wireless"));
            // max over 10m below the limit (-80 by default) means the signal stayed below it for
            // all 10 minutes.
            r.Triggers.Add(new Trigger { Expression = "max(/" + T + "/ubnt.wl.signal[{#SNMPINDEX}],10m)<{$WIFI.SIGNAL.MIN}", Name = "{#SSID}: sinal abaixo de {$WIFI.SIGNAL.MIN} dBm", Priority = "AVERAGE" });
            if (!o.AirOs8)
                r.Triggers.Add(new Trigger { Expression = "max(/" + T + "/ubnt.wl.ccq[{#SNMPINDEX}],10m)<{$WIFI.CCQ.MIN}", Name = "{#SSID}: CCQ abaixo de {$WIFI.CCQ.MIN}%", Priority = "WARNING" });
            // max over 5m equal to 0 means no reading in 5 minutes showed a connected station.
            r.Triggers.Add(new Trigger { Expression = "max(/" + T + "/ubnt.wl.stations[{#SNMPINDEX}],5m)=0", Name = "{#SSID}: nenhuma estação conectada", Priority = "HIGH", Description = "Em enlace ponto a ponto, significa que o link caiu." });
            r.Graphs.Add(new[] { "{#SSID}: Sinal e ruído", "ubnt.wl.signal[{#SNMPINDEX}]", "ubnt.wl.noise[{#SNMPINDEX}]" });
            if (!o.AirOs8)
                r.Graphs.Add(new[] { "{#SSID}: airMAX", "ubnt.airmax.quality[{#SNMPINDEX}]", "ubnt.airmax.capacity[{#SNMPINDEX}]" });
            macros.Add(new[] { "{$WIFI.SIGNAL.MIN}", "-80", "Sinal mínimo do enlace (dBm)" });
            if (!o.AirOs8) macros.Add(new[] { "{$WIFI.CCQ.MIN}", "70", "CCQ mínimo (%)" });
            return r;
        }

        /// <summary>
        /// Per-station discovery every 10 minutes, naming each station by name and MAC; the sixth
        /// column is an optional multiplier.
        /// </summary>
        static Rule UbiquitiStationRule(ZabbixOptions o, string T, List<string[]> macros)
        {
            var r = new Rule { Name = "Ubiquiti - Estações conectadas", Key = "ubnt.sta.discovery", Delay = "10m", Oid = "discovery[{#STA_NAME},1.3.6.1.4.1.41112.1.4.7.1.2,{#STA_MAC},1.3.6.1.4.1.41112.1.4.7.1.1]" };
            var cols = new List<string[]> {
                new[]{"Sinal","1.3.6.1.4.1.41112.1.4.7.1.3","ubnt.sta.signal","FLOAT","dBm",""},
                new[]{"Taxa de transmissão","1.3.6.1.4.1.41112.1.4.7.1.11","ubnt.sta.txrate","FLOAT","bps",""},
                new[]{"Taxa de recepção","1.3.6.1.4.1.41112.1.4.7.1.12","ubnt.sta.rxrate","FLOAT","bps",""},
            };
            if (o.AirOs8)
            {
                // no firmware 8.x entram o CINR e as capacidades em kbps (x1000).
                cols.Add(new[] { "CINR", "1.3.6.1.4.1.41112.1.4.7.1.16", "ubnt.sta.cinr", "FLOAT", "dB", "" });
                // Capacity readings are ×1000: 150,000 becomes 150,000,000 bps.
                cols.Add(new[] { "Capacidade Tx", "1.3.6.1.4.1.41112.1.4.7.1.17", "ubnt.sta.txcap", "FLOAT", "bps", "1000" });
                cols.Add(new[] { "Capacidade Rx", "1.3.6.1.4.1.41112.1.4.7.1.18", "ubnt.sta.rxcap", "FLOAT", "bps", "1000" });
            }
            else
            {
                cols.Add(new[] { "CCQ", "1.3.6.1.4.1.41112.1.4.7.1.6", "ubnt.sta.ccq", "FLOAT", "%", "" });
                cols.Add(new[] { "airMAX qualidade", "1.3.6.1.4.1.41112.1.4.7.1.8", "ubnt.sta.amq", "FLOAT", "%", "" });
            }
            foreach (string[] c in cols)
            {
                Item i = Comp("Estação {#STA_NAME} ({#STA_MAC}): " + c[0], c[1] + ".{#SNMPINDEX}", c[2] + "[{#SNMPINDEX}]", o.StatusDelay, c[3], c[4], "wireless");
                // An empty multiplier adds no preprocessing step.
                if (c[5].Length > 0)
                    i.Preprocessing.Add(new[] { "MULTIPLIER", c[5] });
                // A station tag is added besides the component tag, so items can be filtered per
                // station.
                i.Tags.Add(new[] { "station", "{#STA_NAME}" });
                r.Items.Add(i);
            }
            r.Triggers.Add(new Trigger { Expression = "max(/" + T + "/ubnt.sta.signal[{#SNMPINDEX}],10m)<{$WIFI.SIGNAL.MIN}", Name = "Estação {#STA_NAME}: sinal abaixo de {$WIFI.SIGNAL.MIN} dBm", Priority = "WARNING" });
            // Same macro and default as the link rule; Build keeps only the first copy.
            macros.Add(new[] { "{$WIFI.SIGNAL.MIN}", "-80", "Sinal mínimo do enlace (dBm)" });
            return r;
        }

        /// <summary>
        /// Adds link status, PHY rates and target signal as template-level items, plus one chain
        /// discovery rule, to Build's lists.
        /// </summary>
        static void MimosaItems(ZabbixOptions o, string T, List<Item> items, List<Trigger> triggers, List<Rule> rules, List<string[]> macros)
        {
            // Status stays raw; its trigger fires on any value other than 1.
            Item link = Comp("Link: status (1 = conectado)", "1.3.6.1.4.1.43356.2.1.2.3.3.0", "mimosa.link.status", o.StatusDelay, null, null, "wireless");
            items.Add(link);
            triggers.Add(new Trigger { Expression = "last(/" + T + "/mimosa.link.status)<>1", Name = "Enlace Mimosa desconectado", Priority = "HIGH" });

            string[][] phy = {
                new[]{"Taxa PHY total Tx","1.3.6.1.4.1.43356.2.1.2.6.8.0","mimosa.phy.tx"},
                new[]{"Taxa PHY total Rx","1.3.6.1.4.1.43356.2.1.2.6.9.0","mimosa.phy.rx"}
            };
            foreach (string[] c in phy)
            {
                Item i = Comp(c[0], c[1], c[2], o.StatusDelay, "FLOAT", "bps", "wireless");
                // ×1,000,000 turns the raw rate into bit/s, e.g. 300 becomes 300,000,000 bps.
                i.Preprocessing.Add(new[] { "MULTIPLIER", "1000000" });
                items.Add(i);
            }
            // Target signal is polled hourly and ×0.1, so -655 reads as -65.5 dBm.
            Item sig = Comp("Sinal alvo", "1.3.6.1.4.1.43356.2.1.2.6.6.0", "mimosa.target.signal", "1h", "FLOAT", "dBm", "wireless");
            sig.Preprocessing.Add(new[] { "MULTIPLIER", "0.1" });
            items.Add(sig);

            // Chains are discovered from a frequency column; each row's index names the chain.
            var chain = new Rule { Name = "Mimosa - Chains do rádio", Key = "mimosa.chain.discovery", Oid = "discovery[{#CHAIN_FREQ},1.3.6.1.4.1.43356.2.1.2.6.1.1.6]" };
            // rx, ruído e SNR (tenths -> dB)
            string[][] ch = {
                new[]{"Rx","1.3.6.1.4.1.43356.2.1.2.6.1.1.3","mimosa.chain.rx","dBm"},
                new[]{"Ruído","1.3.6.1.4.1.43356.2.1.2.6.1.1.4","mimosa.chain.noise","dBm"},
                new[]{"SNR","1.3.6.1.4.1.43356.2.1.2.6.1.1.5","mimosa.chain.snr","dB"},
            };
            foreach (string[] c in ch)
            {
                Item i = Comp("Chain {#SNMPINDEX}: " + c[0], c[1] + ".{#SNMPINDEX}", c[2] + "[{#SNMPINDEX}]", o.StatusDelay, "FLOAT", c[3], "wireless");
                // Each chain value is ×0.1, e.g. an SNR of 254 becomes 25.4 dB.
                i.Preprocessing.Add(new[] { "MULTIPLIER", "0.1" });
                chain.Items.Add(i);
            }
            // Signal and SNR triggers fire when the 10-minute maximum stays below their macros,
            // -75 dBm and 20 dB by default.
            chain.Triggers.Add(new Trigger { Expression = "max(/" + T + "/mimosa.chain.rx[{#SNMPINDEX}],10m)<{$WIFI.SIGNAL.MIN}", Name = "Chain {#SNMPINDEX}: sinal abaixo de {$WIFI.SIGNAL.MIN} dBm", Priority = "AVERAGE" });
            chain.Triggers.Add(new Trigger { Expression = "max(/" + T + "/mimosa.chain.snr[{#SNMPINDEX}],10m)<{$WIFI.SNR.MIN}", Name = "Chain {#SNMPINDEX}: SNR abaixo de {$WIFI.SNR.MIN} dB", Priority = "WARNING" });
            chain.Graphs.Add(new[] { "Chain {#SNMPINDEX}: Sinal e ruído", "mimosa.chain.rx[{#SNMPINDEX}]", "mimosa.chain.noise[{#SNMPINDEX}]" });
            rules.Add(chain);
            macros.Add(new[] { "{$WIFI.SIGNAL.MIN}", "-75", "Sinal mínimo por chain (dBm)" });
            macros.Add(new[] { "{$WIFI.SNR.MIN}", "20", "SNR mínimo por chain (dB)" });
        }

        // ---------- Datacom ----------
        static List<Rule> DatacomHealthRules(ZabbixOptions o, string T, List<string[]> macros)
        {
            // Returns four rules (CPU, memory, temperature, fans) and adds the CPU and memory
            // threshold macros.
            var rules = new List<Rule>();

            var cpu = new Rule { Name = "Datacom - CPU", Key = "dmos.cpu.discovery", Oid = "discovery[{#CPU},1.3.6.1.4.1.3709.3.6.4.1.2.1.2]" };
            cpu.Items.Add(Comp("CPU {#SNMPINDEX}: uso", "1.3.6.1.4.1.3709.3.6.4.1.2.1.2.{#SNMPINDEX}", "dmos.cpu[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "%", "cpu"));
            cpu.Triggers.Add(new Trigger { Expression = "min(/" + T + "/dmos.cpu[{#SNMPINDEX}],5m)>{$CPU.UTIL.CRIT}", Name = "CPU {#SNMPINDEX} acima de {$CPU.UTIL.CRIT}%", Priority = "WARNING" });
            rules.Add(cpu);

            // Memory rule: total is polled hourly, used at the general interval, and a calculated
            // percentage is derived from the two.
            var mem = new Rule { Name = "Datacom - Memória", Key = "dmos.mem.discovery", Oid = "discovery[{#MEM_TOTAL},1.3.6.1.4.1.3709.3.6.4.2.2.1.2]" };
            mem.Items.Add(Comp("Memória {#SNMPINDEX}: total", "1.3.6.1.4.1.3709.3.6.4.2.2.1.2.{#SNMPINDEX}", "dmos.mem.total[{#SNMPINDEX}]", "1h", "FLOAT", "B", "memory"));
            mem.Items.Add(Comp("Memória {#SNMPINDEX}: usada", "1.3.6.1.4.1.3709.3.6.4.2.2.1.4.{#SNMPINDEX}", "dmos.mem.used[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "B", "memory"));
            // used/total×100 per index, e.g. 768 MB of 1024 MB gives 75%.
            var util = new Item { Name = "Memória {#SNMPINDEX}: utilização", Type = "CALCULATED", Key = "dmos.mem.util[{#SNMPINDEX}]", Params = "last(//dmos.mem.used[{#SNMPINDEX}])/last(//dmos.mem.total[{#SNMPINDEX}])*100", Delay = o.OtherDelay, ValueType = "FLOAT", Units = "%" };
            util.Tags.Add(new[] { "component", "memory" });
            mem.Items.Add(util);
            mem.Triggers.Add(new Trigger { Expression = "min(/" + T + "/dmos.mem.util[{#SNMPINDEX}],5m)>{$MEMORY.UTIL.MAX}", Name = "Memória {#SNMPINDEX} acima de {$MEMORY.UTIL.MAX}%", Priority = "AVERAGE" });
            rules.Add(mem);

            // O próprio equipamento informa o limite de cada sensor.
            var temp = new Rule { Name = "Datacom - Temperaturas", Key = "dmos.temp.discovery", Oid = "discovery[{#SENSOR},1.3.6.1.4.1.3709.3.6.6.1.3.1.2]" };
            // Temperature and limit are both ×0.1, so 452 and 750 become 45.2 °C and 75.0 °C.
            Item tv = Comp("{#SENSOR}: temperatura", "1.3.6.1.4.1.3709.3.6.6.1.3.1.6.{#SNMPINDEX}", "dmos.temp[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "°C", "temperature");
            tv.Preprocessing.Add(new[] { "MULTIPLIER", "0.1" });
            Item tlim = Comp("{#SENSOR}: limite de temperatura", "1.3.6.1.4.1.3709.3.6.6.1.3.1.3.{#SNMPINDEX}", "dmos.temp.limit[{#SNMPINDEX}]", "1h", "FLOAT", "°C", "temperature");
            tlim.Preprocessing.Add(new[] { "MULTIPLIER", "0.1" });
            temp.Items.Add(tv);
            temp.Items.Add(tlim);
            // Fires when the 5-minute average reaches the device's own limit; requiring the limit
            // above 0 keeps sensors that report a limit of 0 from firing at any temperature.
            temp.Triggers.Add(new Trigger { Expression = "avg(/" + T + "/dmos.temp[{#SNMPINDEX}],5m)>=last(/" + T + "/dmos.temp.limit[{#SNMPINDEX}]) and last(/" + T + "/dmos.temp.limit[{#SNMPINDEX}])>0", Name = "{#SENSOR}: temperatura no limite do equipamento", Priority = "HIGH" });
            rules.Add(temp);

            var fan = new Rule { Name = "Datacom - Ventiladores", Key = "dmos.fan.discovery", Oid = "discovery[{#FAN},1.3.6.1.4.1.3709.3.6.6.1.4.1.2]" };
            fan.Items.Add(Comp("{#FAN}: rotação", "1.3.6.1.4.1.3709.3.6.6.1.4.1.4.{#SNMPINDEX}", "dmos.fan[{#SNMPINDEX}]", o.OtherDelay, null, "rpm", "fan"));
            // max over 5m equal to 0 means the fan reported 0 rpm for all 5 minutes.
            fan.Triggers.Add(new Trigger { Expression = "max(/" + T + "/dmos.fan[{#SNMPINDEX}],5m)=0", Name = "Ventilador {#FAN} parado", Priority = "HIGH" });
            rules.Add(fan);

            // No {$TEMP.MAX} is added because the temperature trigger uses the device limit.
            macros.Add(new[] { "{$CPU.UTIL.CRIT}", "90", "CPU máxima (%)" });
            macros.Add(new[] { "{$MEMORY.UTIL.MAX}", "90", "Memória máxima (%)" });
            return rules;
        }

        /// <summary>
        /// Builds two rules from the same discovery OID, one for Ethernet SFPs and one for PON
        /// ports, split by whether {#IFNAME} starts with gpon.
        /// </summary>
        static List<Rule> DatacomOpticsRules(ZabbixOptions o, string T, List<string[]> macros)
        {
            var rules = new List<Rule>();
            // false builds the Ethernet rule and true the PON rule; keys and item prefixes differ
            // so UUIDs stay distinct.
            foreach (bool pon in new[] { false, true })
            {
                var r = new Rule
                {
                    Name = pon ? "Datacom - SFPs das portas PON" : "Datacom - SFPs Ethernet",
                    Key = pon ? "dmos.sfp.pon.discovery" : "dmos.sfp.eth.discovery",
                    Oid = "discovery[{#IFNAME},1.3.6.1.2.1.31.1.1.1.1,{#SFP_VENDOR},1.3.6.1.4.1.3709.3.6.11.3.1.5]"
                };
                // Only rows with a non-empty SFP vendor value are kept.
                r.Filter.Add(new[] { "{#SFP_VENDOR}", ".+", "" });
                // The same ^gpon pattern is matched for PON and negated for Ethernet, so each row
                // with a vendor value falls into exactly one rule.
                r.Filter.Add(new[] { "{#IFNAME}", "^gpon", pon ? "" : "NOT_MATCHES_REGEX" });
                string p = pon ? "dmos.pon.sfp" : "dmos.sfp";
                var ops = new List<string[]>();
                // Rx power exists only in the Ethernet rule; the trigger below follows the same
                // condition.
                if (!pon)
                    ops.Add(new[] { "Potência Rx", "1.3.6.1.4.1.3709.3.6.8.2.1.1.2.{#SNMPINDEX}.1", p + ".rx[{#SNMPINDEX}]", "dBm" });
                // Na PON não se mede a Rx do SFP: aqui mede-se a Tx do transceptor da própria porta.
                ops.Add(new[] { "Potência Tx", "1.3.6.1.4.1.3709.3.6.8.2.1.1.3.{#SNMPINDEX}.1", p + ".tx[{#SNMPINDEX}]", "dBm" });
                ops.Add(new[] { "Bias", "1.3.6.1.4.1.3709.3.6.8.2.1.1.4.{#SNMPINDEX}.1", p + ".bias[{#SNMPINDEX}]", "mA" });
                ops.Add(new[] { "Temperatura do SFP", "1.3.6.1.4.1.3709.3.6.8.1.1.1.1.{#SNMPINDEX}", p + ".temp[{#SNMPINDEX}]", "°C" });
                foreach (string[] c in ops)
                {
                    Item i = Comp("{#IFNAME}: " + c[0], c[1], c[2], o.OtherDelay, "FLOAT", c[3], "optic");
                    // Every optical value here, temperature included, is ×0.01: -523 becomes -5.23
                    // dBm and 4512 becomes 45.12 °C.
                    i.Preprocessing.Add(new[] { "MULTIPLIER", "0.01" });
                    r.Items.Add(i);
                }
                // Ethernet alerts on low Rx; PON alerts at higher priority on low Tx of the port's
                // own transceiver.
                if (!pon)
                    r.Triggers.Add(new Trigger { Expression = "max(/" + T + "/dmos.sfp.rx[{#SNMPINDEX}],10m)<{$OPTIC.RX.MIN}", Name = "{#IFNAME}: potência Rx abaixo de {$OPTIC.RX.MIN} dBm", Priority = "AVERAGE" });
                else
                    r.Triggers.Add(new Trigger { Expression = "max(/" + T + "/dmos.pon.sfp.tx[{#SNMPINDEX}],10m)<{$PON.TX.MIN}", Name = "{#IFNAME}: potência Tx do SFP PON abaixo de {$PON.TX.MIN} dBm", Priority = "HIGH", Description = "SFP da OLT degradado: todas as ONUs da porta podem ficar com sinal baixo." });
                rules.Add(r);
            }
            // Macros are added once, after both rules are built.
            macros.Add(new[] { "{$OPTIC.RX.MIN}", o.OpticRxMin.ToString(), "Potência Rx mínima (dBm)" });
            macros.Add(new[] { "{$PON.TX.MIN}", "3", "Potência Tx mínima do SFP PON (dBm)" });
            return rules;
        }

        /// <summary>
        /// Per-PON-port ONU counts with a mass-drop trigger and an online/offline graph.
        /// </summary>
        static Rule DatacomPonRule(ZabbixOptions o, string T, List<string[]> macros)
        {
            var r = new Rule { Name = "Datacom - Portas PON", Key = "dmos.pon.discovery", Oid = "discovery[{#PON},1.3.6.1.4.1.3709.3.6.18.2.1.2]" };
            string[][] onu = {
                new[]{"ONUs cadastradas","1.3.6.1.4.1.3709.3.6.18.2.1.3","dmos.pon.total"},
                new[]{"ONUs online","1.3.6.1.4.1.3709.3.6.18.2.1.5","dmos.pon.online"},
                new[]{"ONUs offline","1.3.6.1.4.1.3709.3.6.18.2.1.6","dmos.pon.offline"}
            };
            foreach (string[] c in onu)
            {
                // Counts keep the default value type and empty units; each item carries a pon tag
                // with the port name.
                Item i = Comp("{#PON}: " + c[0], c[1] + ".{#SNMPINDEX}", c[2] + "[{#SNMPINDEX}]", o.StatusDelay, null, "", "pon");
                i.Tags.Add(new[] { "pon", "{#PON}" });
                r.Items.Add(i);
            }
            // queda em massa (rompimento de fibra/splitter/SFP da OLT): offline subiu DELTA em 15 min
            r.Triggers.Add(new Trigger { Expression = "last(/" + T + "/dmos.pon.offline[{#SNMPINDEX}])-min(/" + T + "/dmos.pon.offline[{#SNMPINDEX}],15m)>={$PON.OFFLINE.DELTA}",
                Name = "{#PON}: {$PON.OFFLINE.DELTA} ou mais ONUs caíram em 15 minutos", Priority = "HIGH",
                Description = "Queda em massa na PON: possível rompimento de fibra, splitter ou problema no SFP da OLT." });
            r.Graphs.Add(new[] { "{#PON}: ONUs", "dmos.pon.online[{#SNMPINDEX}]", "dmos.pon.offline[{#SNMPINDEX}]" });
            // The trigger compares the newest offline count with the lowest in the last 15
            // minutes: a minimum of 3 and a current 9 give 6, which reaches the default delta 5
            // and fires.
            macros.Add(new[] { "{$PON.OFFLINE.DELTA}", "5", "ONUs que caem em 15 min para alertar queda em massa" });
            return r;
        }

        /// <summary>
        /// Template-level memory from the UCD scalar objects; Build calls this only in the generic
        /// branch with UcdMemory set, where StorageRule drops RAM.
        /// </summary>
        static void UcdMemoryItems(ZabbixOptions o, string T, List<Item> items, List<Trigger> triggers, List<string[]> macros)
        {
            string[][] c = {
                new[]{"Memória total","1.3.6.1.4.1.2021.4.5.0","ucd.mem.total","1h"},
                new[]{"Memória livre","1.3.6.1.4.1.2021.4.6.0","ucd.mem.free",o.OtherDelay},
                new[]{"Memória em buffers","1.3.6.1.4.1.2021.4.14.0","ucd.mem.buffer",o.OtherDelay},
                new[]{"Memória em cache","1.3.6.1.4.1.2021.4.15.0","ucd.mem.cached",o.OtherDelay}
            };
            foreach (string[] m in c)
            {
                Item i = Comp(m[0], m[1], m[2], m[3], "FLOAT", "B", "memory");
                i.Preprocessing.Add(new[] { "MULTIPLIER", "1024" });    // KB -> B
                items.Add(i);
            }
            // Same formula as the radio memory items: (total−free−buffer−cached)/total×100, e.g. 8
            // GB total, 2 free, 1 buffer and 1 cached give 50%.
            var util = new Item { Name = "Memória: utilização (sem buffers/cache)", Type = "CALCULATED", Key = "ucd.mem.util", Params = "(last(//ucd.mem.total)-last(//ucd.mem.free)-last(//ucd.mem.buffer)-last(//ucd.mem.cached))/last(//ucd.mem.total)*100", Delay = o.OtherDelay, ValueType = "FLOAT", Units = "%" };
            util.Tags.Add(new[] { "component", "memory" });
            items.Add(util);
            // Matched to ucd.mem.util by key in Build.
            triggers.Add(new Trigger { Expression = "min(/" + T + "/ucd.mem.util,5m)>{$MEMORY.UTIL.MAX}", Name = "Memória acima de {$MEMORY.UTIL.MAX}%", Priority = "AVERAGE" });
            macros.Add(new[] { "{$MEMORY.UTIL.MAX}", "90", "Memória máxima (%)" });
        }
        /// <summary>
        /// Temperature, fan and present-PSU sensor rules, plus the {$TEMP.MAX} macro.
        /// </summary>
        static List<Rule> UFiberSensorRules(ZabbixOptions o, string T, List<string[]> macros, List<string> usedMaps)
        {
            var rules = new List<Rule>();
            var temp = new Rule { Name = "UFiber - Temperaturas", Key = "ufiber.temp.discovery", Oid = "discovery[{#SENSOR},1.3.6.1.4.1.41112.1.5.4.2.1.1]" };
            // The raw value 48500 becomes 48.5 °C after the ×0.001 step.
            Item ti = Comp("Sensor de temperatura {#SNMPINDEX}", "1.3.6.1.4.1.41112.1.5.4.2.1.3.{#SNMPINDEX}", "ufiber.temp[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "°C", "temperature");
            ti.Preprocessing.Add(new[] { "MULTIPLIER", "0.001" });   // millidegrees
            temp.Items.Add(ti);
            temp.Triggers.Add(new Trigger { Expression = "avg(/" + T + "/ufiber.temp[{#SNMPINDEX}],5m)>{$TEMP.MAX}", Name = "Sensor {#SNMPINDEX} acima de {$TEMP.MAX} °C", Priority = "HIGH" });
            rules.Add(temp);
            var fan = new Rule { Name = "UFiber - Ventiladores", Key = "ufiber.fan.discovery", Oid = "discovery[{#FAN},1.3.6.1.4.1.41112.1.5.5.2.1.1]" };
            // Fan speed keeps the default value type; its trigger fires when 5 minutes show only 0
            // rpm.
            fan.Items.Add(Comp("Ventilador {#SNMPINDEX}", "1.3.6.1.4.1.41112.1.5.5.2.1.3.{#SNMPINDEX}", "ufiber.fan[{#SNMPINDEX}]", o.OtherDelay, null, "rpm", "fan"));
            fan.Triggers.Add(new Trigger { Expression = "max(/" + T + "/ufiber.fan[{#SNMPINDEX}],5m)=0", Name = "Ventilador {#SNMPINDEX} parado", Priority = "HIGH" });
            rules.Add(fan);
            var psu = new Rule { Name = "UFiber - Fontes", Key = "ufiber.psu.discovery", Oid = "discovery[{#PSU_PRESENT},1.3.6.1.4.1.41112.1.5.3.2.1.2]" };
            psu.Filter.Add(new[] { "{#PSU_PRESENT}", "^1$", "" }); // 1 = fonte presente
            Item pi = Comp("Fonte {#SNMPINDEX}", "1.3.6.1.4.1.41112.1.5.3.2.1.3.{#SNMPINDEX}", "ufiber.psu[{#SNMPINDEX}]", o.StatusDelay, null, null, "power");
            // Reuses the existing PSU state map instead of declaring one; its entries cover values
            // 0 and 1.
            pi.Valuemap = "MikroTik::PSU state"; // 0 = fail
            psu.Items.Add(pi);
            // Unlike the other PSU trigger, any value other than 1 fires here.
            psu.Triggers.Add(new Trigger { Expression = "last(/" + T + "/ufiber.psu[{#SNMPINDEX}])<>1", Name = "Fonte {#SNMPINDEX} com falha ou sem energia", Priority = "HIGH" });
            // The Contains guard keeps the map name from being listed twice, which would write two
            // valuemaps with the same name and UUID.
            if (!usedMaps.Contains("MikroTik::PSU state")) usedMaps.Add("MikroTik::PSU state");
            rules.Add(psu);
            macros.Add(new[] { "{$TEMP.MAX}", "70", "Temperatura máxima (°C)" });
            return rules;
        }
        /// <summary>
        /// Traffic and status for PON and SFP ports; no trigger is built.
        /// </summary>
        static Rule UFiberPortRule(ZabbixOptions o, string T)
        {
            var r = new Rule { Name = "UFiber - Portas PON e SFP", Key = "ufiber.port.discovery", Oid = "discovery[{#PORT},1.3.6.1.4.1.41112.1.5.7.2.1.2,{#SFP_MODEL},1.3.6.1.4.1.41112.1.5.7.2.1.5]" };
            string[][] cols = { new[]{"Entrada","1.3.6.1.4.1.41112.1.5.7.2.1.7","ufiber.port.in"}, new[]{"Saída","1.3.6.1.4.1.41112.1.5.7.2.1.6","ufiber.port.out"} };
            foreach (string[] c in cols)
            {
                // Same counter handling as interface traffic: per-second rate ×8 gives bit/s.
                Item i = Comp("{#PORT}: " + c[0], c[1] + ".{#SNMPINDEX}", c[2] + "[{#SNMPINDEX}]", o.TrafficDelay, "FLOAT", "bps", "network");
                i.Preprocessing.Add(new[] { "CHANGE_PER_SECOND", "" });
                i.Preprocessing.Add(new[] { "MULTIPLIER", "8" });
                i.Tags.Add(new[] { "interface", "{#PORT}" });
                r.Items.Add(i);
            }
            // Status stays raw, with no value map.
            Item st = Comp("{#PORT}: status (1 = up)", "1.3.6.1.4.1.41112.1.5.7.2.1.3.{#SNMPINDEX}", "ufiber.port.status[{#SNMPINDEX}]", o.StatusDelay, null, null, "network");
            r.Items.Add(st);
            r.Graphs.Add(new[] { "{#PORT}: Tráfego", "ufiber.port.in[{#SNMPINDEX}]", "ufiber.port.out[{#SNMPINDEX}]" });
            return r;
        }
        /// <summary>
        /// ONU discovery every 30 minutes with status, signal and PON port items, each tagged with
        /// the ONU name and model.
        /// </summary>
        static Rule UFiberOnuRule(ZabbixOptions o, string T, List<string[]> macros, List<string> usedMaps)
        {
            var r = new Rule { Name = "UFiber - ONUs", Key = "ufiber.onu.discovery", Delay = "30m", Oid = "discovery[{#ONU_NAME},1.3.6.1.4.1.41112.1.5.6.2.1.2,{#ONU_SERIAL},1.3.6.1.4.1.41112.1.5.6.2.1.1,{#ONU_MODEL},1.3.6.1.4.1.41112.1.5.6.2.1.4]" };
            Item st = Comp("ONU {#ONU_NAME} ({#ONU_SERIAL}): status", "1.3.6.1.4.1.41112.1.5.6.2.1.3.{#SNMPINDEX}", "ufiber.onu.status[{#SNMPINDEX}]", o.StatusDelay, null, null, "pon");
            st.Valuemap = "UFiber::ONU status";
            Item sg = Comp("ONU {#ONU_NAME} ({#ONU_SERIAL}): sinal", "1.3.6.1.4.1.41112.1.5.6.2.1.9.{#SNMPINDEX}", "ufiber.onu.signal[{#SNMPINDEX}]", o.OtherDelay, "FLOAT", "dBm", "pon");
            // Signal is ×0.01: -2350 becomes -23.5 dBm.
            sg.Preprocessing.Add(new[] { "MULTIPLIER", "0.01" });
            Item pt = Comp("ONU {#ONU_NAME} ({#ONU_SERIAL}): porta PON", "1.3.6.1.4.1.41112.1.5.6.2.1.5.{#SNMPINDEX}", "ufiber.onu.port[{#SNMPINDEX}]", "1h", null, null, "pon");
            foreach (Item x in new[] { st, sg, pt })
            {
                x.Tags.Add(new[] { "onu", "{#ONU_NAME}" });
                x.Tags.Add(new[] { "onu_model", "{#ONU_MODEL}" });
                r.Items.Add(x);
            }
            // With the mapped status values 1 and 2, the maximum over {$ONU.OFFLINE.TIME} equals 2
            // only if no reading in that window was 1.
            r.Triggers.Add(new Trigger { Expression = "max(/" + T + "/ufiber.onu.status[{#SNMPINDEX}],{$ONU.OFFLINE.TIME})=2", Name = "ONU {#ONU_NAME} offline", Priority = "WARNING", Description = "ONU offline por {$ONU.OFFLINE.TIME}." });
            // Fires when the signal stays below {$ONU.RX.MIN} for 15 minutes, except while the
            // latest reading is exactly 0.
            r.Triggers.Add(new Trigger { Expression = "max(/" + T + "/ufiber.onu.signal[{#SNMPINDEX}],15m)<{$ONU.RX.MIN} and last(/" + T + "/ufiber.onu.signal[{#SNMPINDEX}])<>0", Name = "ONU {#ONU_NAME}: sinal abaixo de {$ONU.RX.MIN} dBm", Priority = "AVERAGE", Description = "Sinal óptico baixo: verifique conectores, emendas e o splitter do cliente." });
            usedMaps.Add("UFiber::ONU status");
            macros.Add(new[] { "{$ONU.RX.MIN}", "-27", "Sinal mínimo da ONU (dBm)" });
            macros.Add(new[] { "{$ONU.OFFLINE.TIME}", "10m", "Tempo offline para alertar" });
            return r;
        }

        /// <summary>
        /// BGP4-MIB peer discovery with state and time-in-state items and a not-established
        /// trigger.
        /// </summary>
        static Rule BgpRule(ZabbixOptions o, string T, List<string> usedMaps)
        {
            var r = new Rule { Name = "BGP - Peers", Key = "bgp.peer.discovery", Oid = "discovery[{#PEER_STATE},1.3.6.1.2.1.15.3.1.2,{#PEER_AS},1.3.6.1.2.1.15.3.1.9,{#PEER_ADMIN},1.3.6.1.2.1.15.3.1.3]" };
            // Keeps only peers whose admin status column is exactly 2.
            r.Filter.Add(new[] { "{#PEER_ADMIN}", "^2$", "" });
            Item st = Comp("Peer BGP {#SNMPINDEX} (AS {#PEER_AS}): Estado", "1.3.6.1.2.1.15.3.1.2.{#SNMPINDEX}", "bgp.peer.state[{#SNMPINDEX}]", o.StatusDelay, null, null, "bgp");
            st.Valuemap = "BGP4-MIB::bgpPeerState";
            r.Items.Add(st);
            // Time in state keeps the default value type and is shown with the uptime unit, with
            // no scaling.
            r.Items.Add(Comp("Peer BGP {#SNMPINDEX} (AS {#PEER_AS}): Tempo no estado", "1.3.6.1.2.1.15.3.1.16.{#SNMPINDEX}", "bgp.peer.uptime[{#SNMPINDEX}]", o.OtherDelay, null, "uptime", "bgp"));
            // Any state other than 6, shown as established by the map, fires.
            r.Triggers.Add(new Trigger { Expression = "last(/" + T + "/bgp.peer.state[{#SNMPINDEX}])<>6", Name = "Peer BGP {#SNMPINDEX} (AS {#PEER_AS}) fora de Established", Priority = "HIGH", Description = "Sessão BGP caiu ou não estabeleceu." });
            usedMaps.Add("BGP4-MIB::bgpPeerState");
            return r;
        }

        /// <summary>
        /// Turns one user OID into a template-level item; its ASN type picks the value type,
        /// preprocessing and interval.
        /// </summary>
        static Item CustomItem(CustomOid c, ZabbixOptions o)
        {
            // An empty name falls back to the OID text.
            string nm = c.Name.Length > 0 ? c.Name : c.Oid;
            // The key embeds the OID, so two custom entries with the same OID produce the same key
            // and item UUID.
            var it = new Item { Name = nm, Oid = c.Oid, Key = "nt.oid[" + c.Oid + "]", Delay = o.OtherDelay };
            switch (c.Type)
            {
                // Counters become per-second rates; names containing "Octets" (ordinal,
                // case-sensitive) are also ×8 and shown as bps, so "ifHCInOctets" qualifies but
                // "in octets" does not.
                case AsnType.Counter32: case AsnType.Counter64:
                    it.ValueType = "FLOAT";
                    it.Preprocessing.Add(new[] { "CHANGE_PER_SECOND", "" });
                    if (nm.IndexOf("Octets", StringComparison.Ordinal) >= 0)
                    { it.Preprocessing.Add(new[] { "MULTIPLIER", "8" }); it.Units = "bps"; }
                    break;
                // Integers are stored as floats without preprocessing.
                case AsnType.Integer:
                    it.ValueType = "FLOAT"; break;
                // TimeTicks ×0.01 gives seconds, e.g. 360000 becomes 3600 s, shown with the uptime
                // unit.
                case AsnType.TimeTicks:
                    it.ValueType = "FLOAT"; it.Units = "uptime"; it.Preprocessing.Add(new[] { "MULTIPLIER", "0.01" }); break;
                // No value type is set, so WriteItem omits value_type.
                case AsnType.Unsigned32: // Gauge32: tipo de valor padrão
                    break;
                // Any other type is stored as CHAR, polled hourly, and gets trends '0' from
                // WriteItem.
                default:
                    it.ValueType = "CHAR"; it.Delay = "1h"; break; // atualização esporádica, conhecimento do equipamento
            }
            it.Tags.Add(new[] { "component", "custom" });
            return it;
        }

        // ================= helpers =================

        static Item Snmp(string name, string oid, string key, string delay, string valueType, string units, string component)
        {
            // Builds an SNMP_AGENT item with a single component tag; Comp below builds the same
            // shape.
            var i = new Item { Name = name, Oid = oid, Key = key, Delay = delay, ValueType = valueType, Units = units };
            i.Tags.Add(new[] { "component", component });
            return i;
        }

        /// <summary>
        /// Interface prototype: appends .{#SNMPINDEX} to the column OID and tags component,
        /// interface name and alias.
        /// </summary>
        static Item IfItem(string name, string column, string key, string delay, string valueType, string units)
        {
            var i = new Item { Name = name, Oid = column + ".{#SNMPINDEX}", Key = key, Delay = delay, ValueType = valueType, Units = units };
            i.Tags.Add(new[] { "component", "network" });
            i.Tags.Add(new[] { "interface", "{#IFNAME}" });
            i.Tags.Add(new[] { "description", "{#IFALIAS}" });
            return i;
        }

        /// <summary>
        /// SNMP item or prototype with one component tag; callers pass the full OID, including any
        /// {#SNMPINDEX} suffix.
        /// </summary>
        static Item Comp(string name, string oid, string key, string delay, string valueType, string units, string component)
        {
            var i = new Item { Name = name, Oid = oid, Key = key, Delay = delay, ValueType = valueType, Units = units };
            i.Tags.Add(new[] { "component", component });
            return i;
        }

        /// <summary>
        /// Writes one item at indent ind with its fields at ind+2; null fields and empty lists are
        /// left out.
        /// </summary>
        static void WriteItem(StringBuilder y, int ind, Item it, string T)
        {
            // Item UUID hashes T with "item:" and the key, so keys must be unique within a
            // template or UUIDs repeat.
            P(y, ind, "- uuid: " + Uuid(T, "item:" + it.Key));
            int c = ind + 2;
            P(y, c, "name: " + Q(it.Name));
            // Type and value type are written unquoted because they are enum words.
            P(y, c, "type: " + it.Type);
            if (it.Oid != null) P(y, c, "snmp_oid: " + Q(it.Oid));
            P(y, c, "key: " + Q(it.Key));
            if (it.Params != null) P(y, c, "params: " + Q(it.Params));
            if (it.Delay != null) P(y, c, "delay: " + Q(it.Delay));
            if (it.ValueType != null) P(y, c, "value_type: " + it.ValueType);
            // CHAR and TEXT items get trends '0' since trends apply only to numeric values.
            if (it.ValueType == "CHAR" || it.ValueType == "TEXT") P(y, c, "trends: '0'");
            if (it.Units != null) P(y, c, "units: " + Q(it.Units));
            if (it.Valuemap != null)
            {
                P(y, c, "valuemap:");
                P(y, c + 2, "name: " + Q(it.Valuemap));
            }
            if (it.Preprocessing.Count > 0)
            {
                P(y, c, "preprocessing:");
                foreach (string[] p in it.Preprocessing)
                {
                    // Each preprocessing step is written with exactly one parameter, even when it
                    // is empty as for CHANGE_PER_SECOND.
                    P(y, c + 2, "- type: " + p[0]);
                    P(y, c + 4, "parameters:");
                    P(y, c + 6, "- " + Q(p[1]));
                }
            }
            if (it.Tags.Count > 0)
            {
                P(y, c, "tags:");
                foreach (string[] tg in it.Tags)
                {
                    P(y, c + 2, "- tag: " + Q(tg[0]));
                    P(y, c + 4, "value: " + Q(tg[1]));
                }
            }
        }

        static void WriteTrigger(StringBuilder y, int ind, Trigger t, string T)
        {
            // The UUID hashes the expression text, so editing an expression gives the trigger a
            // new UUID.
            P(y, ind, "- uuid: " + Uuid(T, "trigger:" + t.Expression));
            P(y, ind + 2, "expression: " + Q(t.Expression));
            P(y, ind + 2, "name: " + Q(t.Name));
            // Priority is written unquoted as the enum name.
            P(y, ind + 2, "priority: " + t.Priority);
            if (t.Description.Length > 0) P(y, ind + 2, "description: " + Q(t.Description));
        }

        /// <summary>
        /// Writes a discovery rule: header, optional filter, item prototypes, then optional trigger
        /// and graph prototypes.
        /// </summary>
        static void WriteRule(StringBuilder y, int ind, Rule r, string T)
        {
            // Rule UUID is scoped by T and the rule key, so rule keys must be distinct.
            P(y, ind, "- uuid: " + Uuid(T, "rule:" + r.Key));
            int c = ind + 2;
            P(y, c, "name: " + Q(r.Name));
            P(y, c, "type: SNMP_AGENT");
            P(y, c, "snmp_oid: " + Q(r.Oid));
            P(y, c, "key: " + Q(r.Key));
            // Delay is quoted because values like 1h are strings in the export.
            P(y, c, "delay: " + Q(r.Delay));
            if (r.Filter.Count > 0)
            {
                P(y, c, "filter:");
                // All conditions are combined with AND; formulaid labels them A, B, C in list
                // order.
                P(y, c + 2, "evaltype: AND");
                P(y, c + 2, "conditions:");
                for (int k = 0; k < r.Filter.Count; k++)
                {
                    string[] f = r.Filter[k];
                    P(y, c + 4, "- macro: " + Q(f[0]));
                    P(y, c + 6, "value: " + Q(f[1]));
                    // An empty operator is omitted so the default regex match applies.
                    if (f[2].Length > 0) P(y, c + 6, "operator: " + f[2]);
                    // 'A' plus the position gives the letter: the third condition gets C.
                    P(y, c + 6, "formulaid: " + (char)('A' + k));
                }
            }
            // item_prototypes is written unconditionally; each rule built here adds at least one
            // item.
            P(y, c, "item_prototypes:");
            foreach (Item it in r.Items)
                WriteItem(y, c + 2, it, T);
            if (r.Triggers.Count > 0)
            {
                P(y, c, "trigger_prototypes:");
                foreach (Trigger t in r.Triggers)
                    WriteTrigger(y, c + 2, t, T);
            }
            if (r.Graphs.Count > 0)
            {
                P(y, c, "graph_prototypes:");
                foreach (string[] g in r.Graphs)
                {
                    // Graph UUID uses the graph name, which contains LLD macros, so names must
                    // differ between rules in the same template.
                    P(y, c + 2, "- uuid: " + Uuid(T, "graph:" + g[0]));
                    P(y, c + 4, "name: " + Q(g[0]));
                    P(y, c + 4, "graph_items:");
                    P(y, c + 6, "- drawtype: GRADIENT_LINE");
                    P(y, c + 8, "color: 00AEEF");
                    P(y, c + 8, "item:");
                    // Both graph items point at the template by its technical name T.
                    P(y, c + 10, "host: " + Q(T));
                    P(y, c + 10, "key: " + Q(g[1]));
                    // The second graph item sets sortorder 1; the first has none written.
                    P(y, c + 6, "- sortorder: '1'");
                    P(y, c + 8, "drawtype: BOLD_LINE");
                    P(y, c + 8, "color: 0A2D40");
                    P(y, c + 8, "item:");
                    P(y, c + 10, "host: " + Q(T));
                    P(y, c + 10, "key: " + Q(g[2]));
                }
            }
        }

        /// <summary>
        /// Appends indent spaces, the text and a newline; all output passes through here.
        /// </summary>
        static void P(StringBuilder y, int indent, string line) { y.Append(' ', indent).Append(line).Append('\n'); }

        // escalar YAML entre aspas simples: barras invertidas (ex.: "\d") ficam literais
        static string Q(string s)
        {
            // Null becomes ''; line breaks become spaces so a value stays on one line, and single
            // quotes are doubled per YAML, so it's becomes 'it''s'.
            return "'" + (s ?? "").Replace("\r", " ").Replace("\n", " ").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Deterministic UUID-shaped identifier: MD5 of scope, '|' and key, with version and
        /// variant bits set, printed as 32 lowercase hex digits without dashes.
        /// </summary>
        static string Uuid(string scope, string key)
        {
            byte[] h;
            // UTF-8 bytes of "scope|key"; the separator keeps scope "ab" with key "c" apart from
            // scope "a" with key "bc".
            using (MD5 m = MD5.Create()) h = m.ComputeHash(Encoding.UTF8.GetBytes(scope + "|" + key));
            // Sets the high nibble of byte 6 to 4, marking version 4.
            h[6] = (byte)((h[6] & 0x0F) | 0x40);
            // Sets the top two bits of byte 8 to binary 10, the RFC 4122 variant.
            h[8] = (byte)((h[8] & 0x3F) | 0x80);
            var sb = new StringBuilder();
            // x2 gives two lowercase hex digits per byte, 32 characters in all.
            foreach (byte b in h) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
