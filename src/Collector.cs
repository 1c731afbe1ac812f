/*
 * Builds a full snapshot of one SNMP device and turns raw counter readings into traffic rates.
 * LoadDevice runs the whole pass. It reads the system group, picks a vendor, then fills
 * interfaces, addresses, health, optics, wireless, PON and BGP data, and takes the first counter
 * sample. Later polls call PollCounters and PollExtraCounters and feed the result to ApplySample,
 * which keeps a baseline on each IfInfo between calls. Ports of a UFiber OLT have no ifIndex, so
 * they are given pseudo indexes above PseudoIndexBase. The same pseudo index is used when they are
 * loaded, when they are polled and when their samples are applied.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ObvoLin
{
    /// One device, the result of an SNMP walk on all interface tables.
    public static class Collector
    {
        /// <summary>
        /// Maps the enterprise number, which is the arc right after 1.3.6.1.4.1 in sysObjectID, to
        /// a display name. DetectVendor gives a specific Vendor value for only some of these
        /// numbers. The other names are used only as text, and their vendor stays Generic.
        /// </summary>
        static readonly Dictionary<string, string> Enterprises = new Dictionary<string, string>
        {
            { "9", "Cisco" }, { "2011", "Huawei" }, { "14988", "MikroTik" }, { "2636", "Juniper" },
            { "8072", "Net-SNMP (Linux)" }, { "41112", "Ubiquiti" }, { "3902", "ZTE" },
            { "25506", "H3C" }, { "6527", "Nokia" }, { "30065", "Arista" }, { "12356", "Fortinet" },
            { "311", "Microsoft" }, { "4881", "Ruijie" }, { "6486", "Alcatel-Lucent" }, { "1916", "Extreme" },
            { "3709", "Datacom" }, { "43356", "Mimosa / Airspan" }, { "10002", "Linux (Frogfoot)" },
            { "37950", "V-SOL" }
        };

        // UFiber port table entries have no ifIndex. They are projected into a separate index space
        // starting at this base, so they can be handled like interfaces. Real ifIndexes are expected
        // to stay below it.
        public const int PseudoIndexBase = 2000000000;

        /// Counters are fetched with GET for a few interfaces per request; when the agent answers
        /// tooBig (error status 1), the batch is halved.
        public const int GetBatchInterfaces = 6;

        /// Seconds without any counter change after which the rate drops to zero.
        public const double IdleSeconds = 60;

        /// <summary>
        /// Loading order matters here. Entity names must be loaded before health and Huawei optics,
        /// which look names up by entity index. Interfaces must exist before the byIndex map, IP
        /// addresses and Datacom optics. Optics must be loaded before LinkOpticsToInterfaces. The
        /// first counter sample is taken last, over every index gathered by then.
        /// </summary>
        public static DeviceInfo LoadDevice(SnmpClient c)
        {
            DeviceInfo dev = new DeviceInfo();
            // One GET asks for all six system scalars. Each answer is matched back by OID rather
            // than by position, so a missing or reordered binding cannot land in the wrong field.
            foreach (VarBind vb in c.Get(Mib.SysDescr, Mib.SysObjectId, Mib.SysUpTime, Mib.SysContact, Mib.SysName, Mib.SysLocation))
            {
                // A scalar that the agent does not have comes back as an exception binding.
                // Skipping it leaves that DeviceInfo field at its default.
                if (vb.IsException) continue;
                string o = vb.Oid.ToString();
                if (o == Mib.SysDescr.ToString()) dev.SysDescr = vb.ToText();
                else if (o == Mib.SysObjectId.ToString()) dev.SysObjectId = vb.ToDisplay();
                else if (o == Mib.SysUpTime.ToString()) dev.UpTimeTicks = vb.ToULong();
                else if (o == Mib.SysContact.ToString()) dev.SysContact = vb.ToText();
                else if (o == Mib.SysName.ToString()) dev.SysName = vb.ToText();
                else if (o == Mib.SysLocation.ToString()) dev.SysLocation = vb.ToText();
            }
            // DetectVendor sets VendorName through its out parameter and returns the Vendor value.
            dev.Vendor = DetectVendor(dev.SysObjectId, dev.SysDescr, out dev.VendorName);
            // Some Linux-based radios report a generic sysObjectID and a kernel string in
            // sysDescr. The extra walk runs only in that case. Any row in the Ubiquiti SSID column
            // reclassifies the device.
            if (dev.Vendor == Vendor.Generic && dev.SysDescr.StartsWith("Linux", StringComparison.OrdinalIgnoreCase)
                && c.Walk(Mib.UbntWlSsid).Count > 0)
            {
                dev.Vendor = Vendor.Ubiquiti;
                dev.VendorName = "Ubiquiti";
            }
            // Each vendor branch fills only ModelOverride and VersionOverride. When an override
            // stays unset, the model and version are left to DeviceInfo.
            if (dev.Vendor == Vendor.Mimosa)
            {
                foreach (VarBind vb in c.Get(Mib.MimosaFirmware))
                    if (!vb.IsException) dev.VersionOverride = vb.ToText();
                // The model is in sysDescr itself ("AIRSPAN-ProXM-5SM-90"); drop the prefix, keep the rest.
                dev.ModelOverride = dev.SysDescr.Replace("AIRSPAN-", "").Trim() + " (Mimosa)";
            }
            else if (dev.Vendor == Vendor.Datacom)
            {
                // On Datacom, sysDescr carries everything already: "<model> (<OS> version <version>)".
                Match m = Regex.Match(dev.SysDescr, @"^(.*?)\s*\((\w+) version ([0-9][\w.\-]*?)(-\d+-g[0-9a-f]+)?\)");
                // Example: "Sw1 (Os version 1.2.3-4-g9f)" gives model "Sw1" and version "1.2.3
                // (Os)". The optional "-4-g9f" group is matched but dropped. When there is no
                // match, neither override is set.
                if (m.Success)
                {
                    dev.ModelOverride = m.Groups[1].Value;
                    dev.VersionOverride = m.Groups[3].Value + " (" + m.Groups[2].Value + ")";
                }
            }
            else if (dev.Vendor == Vendor.UFiber)
            {
                // The model and the firmware come in one GET. Any answer whose OID is not the
                // model OID is treated as the firmware string.
                foreach (VarBind vb in c.Get(Mib.UfModel, Mib.UfFirmware))
                    if (!vb.IsException)
                    {
                        if (vb.Oid.ToString() == Mib.UfModel.ToString()) dev.ModelOverride = vb.ToText();
                        else
                        {
                            // Example: a firmware text containing ".v4.1.2" gives "4.1.2
                            // (EdgeOS)". When the text has no ".vX.Y.Z" part, it is used as it
                            // stands.
                            Match m = Regex.Match(vb.ToText(), @"\.v(\d+\.\d+\.\d+)");
                            dev.VersionOverride = m.Success ? m.Groups[1].Value + " (EdgeOS)" : vb.ToText();
                        }
                    }
            }
            else if (dev.Vendor == Vendor.MikroTik)
            {
                // The board name becomes the model. Any other non-exception answer from this GET
                // is taken as the version.
                foreach (VarBind vb in c.Get(Mib.MtxrBoardName, Mib.MtxrLicVersion))
                    if (!vb.IsException)
                    {
                        if (vb.Oid.ToString() == Mib.MtxrBoardName.ToString()) dev.ModelOverride = vb.ToText();
                        else dev.VersionOverride = vb.ToText();
                    }
            }
            else if (dev.Vendor == Vendor.Ubiquiti)
            {
                // airOS runs Linux, so sysDescr is just a kernel string. Model and version come from
                // the IEEE 802.11 MIB.
                var id = c.WalkColumns(Mib.Dot11ProductName, Mib.Dot11ProductVersion);
                // Only the first row of each column is used, so only the first 802.11 entity shows
                // up in the model and version.
                if (id[0].Count > 0) dev.ModelOverride = id[0][0].ToText();
                if (id[1].Count > 0)
                {
                    var v = id[1][0].ToText();
                    var m = Regex.Match(v, @"v(\d+\.\d+(\.\d+)?)");
                    // The version keeps the first dotted field of the raw string as a tag.
                    // Example: "AB.cd.v8.7.1" gives "8.7.1 (AB)". When no "vN.N" is found, the raw
                    // text is kept.
                    dev.VersionOverride = m.Success ? m.Groups[1].Value + " (" + v.Split('.')[0] + ")" : v;
                }
            }

            // The useHC flag set here picks 64-bit or 32-bit octet columns for every later
            // PollCounters call and for the Delta wrap logic.
            dev.Interfaces = LoadInterfaces(c, out dev.UseHC);
            if (dev.Vendor == Vendor.UFiber)
                dev.Interfaces.AddRange(LoadUFiberPorts(c));
            // When an index appears twice, the later interface wins. UFiber pseudo-indexed ports
            // are included, so ApplySample can match their samples later.
            Dictionary<int, IfInfo> byIndex = new Dictionary<int, IfInfo>();
            foreach (IfInfo f in dev.Interfaces) byIndex[f.Index] = f;

            // The interface name and description for each address are resolved through byIndex.
            dev.IpAddresses = LoadIpAddresses(c, byIndex);
            dev.EntityNames = LoadEntityNames(c);
            // LoadHealth reads dev.Vendor and dev.EntityNames, and it can set dev.HasUcdMemory as
            // a side effect.
            HealthSnapshot health = LoadHealth(c, dev);
            dev.Health = health.Health;
            dev.Sensors = health.Sensors;
            dev.Storage = health.Storage;
            // Datacom optics take their names from dev.Interfaces, so the interfaces must already
            // be loaded at this point.
            dev.Optics = LoadOptics(c, dev);
            // This runs after the optics are known and before any later step that relies on the
            // links.
            dev.LinkOpticsToInterfaces();
            // LoadWireless reads dev.Version for the airOS 8 check, so it runs after the version
            // overrides are set.
            dev.Wireless = LoadWireless(c, dev);
            dev.Pon = LoadPon(c, dev, out dev.Onus);
            dev.BgpPeers = LoadBgpPeers(c);

            // The keys include pseudo indexes, but PollCounters filters them out. The UFiber ports
            // are read by PollExtraCounters instead.
            dev.FirstSample = PollCounters(c, dev.UseHC, byIndex.Keys);
            dev.FirstSample.AddRange(PollExtraCounters(c, dev));
            // The time is taken after both polls finish. It becomes the reference time for this
            // first sample.
            dev.FirstSampleTime = DateTime.UtcNow;
            return dev;
        }

        /// <summary>
        /// This finds or creates the IfInfo for the last OID arc, which is the ifIndex. Each column
        /// loop can then fill any interface, whichever column listed it first.
        /// </summary>
        static IfInfo GetIf(SortedDictionary<int, IfInfo> d, VarBind vb)
        {
            int idx = (int)vb.Oid.Last;
            IfInfo f;
            if (!d.TryGetValue(idx, out f)) { f = new IfInfo { Index = idx }; d[idx] = f; }
            return f;
        }

        /// <summary>
        /// The interface list is built from two batches of column walks. A row that appears in only
        /// some columns still produces an interface, with the other fields at their defaults. The
        /// SortedDictionary returns the list in ascending ifIndex order.
        /// </summary>
        public static List<IfInfo> LoadInterfaces(SnmpClient c, out bool useHC)
        {
            SortedDictionary<int, IfInfo> d = new SortedDictionary<int, IfInfo>();
            var r = c.WalkColumns(Mib.IfDescr, Mib.IfType, Mib.IfSpeed, Mib.IfAdminStatus, Mib.IfOperStatus, Mib.IfPhysAddress);
            foreach (VarBind vb in r[0]) GetIf(d, vb).Descr = vb.ToText();
            foreach (VarBind vb in r[1]) GetIf(d, vb).Type = (int)vb.ToLong();
            foreach (VarBind vb in r[2]) GetIf(d, vb).SpeedBps = vb.ToULong();
            foreach (VarBind vb in r[3]) GetIf(d, vb).Admin = (int)vb.ToLong();
            foreach (VarBind vb in r[4]) GetIf(d, vb).Oper = (int)vb.ToLong();
            // Only 6-byte physical addresses are kept as a MAC. Longer or empty values are
            // ignored.
            foreach (VarBind vb in r[5]) if (vb.Data.Length == 6) GetIf(d, vb).Mac = VarBind.Hex(vb.Data);

            var names = c.WalkColumns(Mib.IfName, Mib.IfAlias, Mib.IfHighSpeed);
            foreach (VarBind vb in names[0]) GetIf(d, vb).Name = vb.ToText();
            foreach (VarBind vb in names[1]) GetIf(d, vb).Alias = vb.ToText();
            foreach (VarBind vb in names[2])
            {
                // Example: 10000 from ifHighSpeed gives 10,000,000,000 bps and overrides ifSpeed.
                // A zero keeps the ifSpeed value.
                ulong mb = vb.ToULong();
                // ifHighSpeed comes in Mb/s. For >4Gb ports, ifSpeed is saturated and ifHighSpeed is the real one.
                if (mb > 0) GetIf(d, vb).SpeedBps = mb * 1000000.0;
            }

            // The GET probe uses the smallest existing ifIndex, or 1 when the table is empty. The
            // type must be Counter64, because some agents return a different type or an
            // exception for a missing index. The walk is a fallback for agents where that one
            // index has no HC counter.
            useHC = false;
            // SNMPv1 has no Counter64. Otherwise probe one existing index with GET, then fall back to a walk.
            if (c.Version != 0)
            {
                // The probe OID is ifHCInOctets followed by the chosen index, for example
                // ifHCInOctets.3 when 3 is the smallest ifIndex.
                List<VarBind> gv = c.Get(Oid.Parse(Mib.IfHCInOctets.ToString() + "." + (d.Count > 0 ? FirstKey(d) : 1)));
                // The probe counts as a success only when a binding comes back, is not an
                // exception and has the Counter64 type.
                useHC = gv.Count > 0 && !gv[0].IsException && gv[0].Type == AsnType.Counter64;
                // The fallback walks the whole HC column. Any row at all turns HC counters on.
                if (!useHC) useHC = c.WalkColumns(Mib.IfHCInOctets)[0].Count > 0;
            }

            List<IfInfo> list = new List<IfInfo>(d.Values);
            // The name falls back first to ifDescr, then to "if" plus the index. Example: index 7
            // with no name and no description becomes "if7".
            foreach (IfInfo f in list) if (f.Name.Length == 0) f.Name = f.Descr.Length > 0 ? f.Descr : "if" + f.Index;
            return list;
        }

        /// <summary>
        /// Because the dictionary is sorted, the first key is the smallest ifIndex. An empty
        /// dictionary gives 1.
        /// </summary>
        static int FirstKey(SortedDictionary<int, IfInfo> d) { foreach (int k in d.Keys) return k; return 1; }

        /// <summary>
        /// This turns the UFiber port table into IfInfo entries with pseudo indexes.
        /// PollExtraCounters and LoadUFiberPon use the same index, so the port can be treated like
        /// an ordinary interface.
        /// </summary>
        public static List<IfInfo> LoadUFiberPorts(SnmpClient c)
        {
            List<IfInfo> list = new List<IfInfo>();
            var rows = c.WalkColumns(Mib.UfPortName, Mib.UfPortStatus, Mib.UfPortSfpVendor, Mib.UfPortSfpModel);
            var oper = new Dictionary<uint, long>(); var sfp = new Dictionary<uint, string>();
            // The status and SFP columns are keyed by the port's last arc, which is joined to the
            // name rows below.
            foreach (VarBind v in rows[1]) oper[v.Oid.Last] = v.ToLong();
            foreach (VarBind v in rows[2]) sfp[v.Oid.Last] = v.ToText();
            // The SFP model is appended to the vendor text. Example: vendor "AB" and model "X1"
            // give "AB X1". A missing vendor leaves only the trimmed model.
            foreach (VarBind v in rows[3]) { string s; sfp.TryGetValue(v.Oid.Last, out s); sfp[v.Oid.Last] = (s + " " + v.ToText()).Trim(); }
            foreach (VarBind v in rows[0])
            {
                string nm = v.ToText();
                // Example: port row 3 named "pon1" gets Index 2000000003 and 2,488,000,000 bps.
                // Non-pon ports get 10 Gb/s. Admin is always 1. Oper is 0 when the status column
                // has no row for the port.
                list.Add(new IfInfo { Index = PseudoIndexBase + (int)v.Oid.Last, Name = nm,
                    Alias = sfp.TryGetValue(v.Oid.Last, out string s) && s.Length > 0 ? "SFP " + s : "",
                    Admin = 1, Oper = oper.TryGetValue(v.Oid.Last, out long o) ? (int)o : 0,
                    SpeedBps = nm.StartsWith("pon", StringComparison.OrdinalIgnoreCase) ? 2488000000.0 : 10000000000.0 });
            }
            return list;
        }

        /// <summary>
        /// This returns UFiber port octet counters and status under the same pseudo indexes as
        /// LoadUFiberPorts. For every other vendor it returns an empty list. Error and discard
        /// fields are not filled here.
        /// </summary>
        public static List<CounterSample> PollExtraCounters(SnmpClient c, DeviceInfo dev)
        {
            List<CounterSample> res = new List<CounterSample>();
            // For non-UFiber devices there is nothing extra to poll, and no SNMP traffic is sent.
            if (dev.Vendor != Vendor.UFiber) return res;
            var rows = c.WalkColumns(Mib.UfPortRxBytes, Mib.UfPortTxBytes, Mib.UfPortStatus);
            var map = new Dictionary<uint, CounterSample>();
            // This creates a sample for each new port on first sight and adds it to res at once.
            // Samples come back in the order they were first seen, not sorted.
            Func<VarBind, CounterSample> get = vb => {
                CounterSample s; if (!map.TryGetValue(vb.Oid.Last, out s)) { s = new CounterSample { Index = PseudoIndexBase + (int)vb.Oid.Last }; map[vb.Oid.Last] = s; res.Add(s); } return s; };
            foreach (VarBind v in rows[0]) { var s = get(v); s.In = v.ToULong(); s.HasIn = true; }
            foreach (VarBind v in rows[1]) { var s = get(v); s.Out = v.ToULong(); s.HasOut = true; }
            foreach (VarBind v in rows[2]) get(v).Oper = (int)v.ToLong();
            return res;
        }

        /// <summary>
        /// With index filtering and SNMP v2c or later, counters are fetched by targeted GET
        /// batches. Otherwise the whole column set is walked. Samples come back in ascending index
        /// order. A sample has HasIn and HasOut set only when its octet columns answered.
        /// </summary>
        public static List<CounterSample> PollCounters(SnmpClient c, bool useHC, ICollection<int> indexes)
        {
            // The result arrays below are read by position, so the column order must stay: in
            // octets, out octets, oper status, in and out errors, in and out discards.
            Oid[] cols = useHC
                ? new[] { Mib.IfHCInOctets, Mib.IfHCOutOctets, Mib.IfOperStatus, Mib.IfInErrors, Mib.IfOutErrors, Mib.IfInDiscards, Mib.IfOutDiscards }
                : new[] { Mib.IfInOctets, Mib.IfOutOctets, Mib.IfOperStatus, Mib.IfInErrors, Mib.IfOutErrors, Mib.IfInDiscards, Mib.IfOutDiscards };
            List<VarBind>[] r;
            if (indexes != null)
            {
                // Only ask for real ifTable indexes; the pseudo-indexed ports are polled separately.
                var real = new List<int>(); foreach (int i in indexes) if (i < PseudoIndexBase) real.Add(i); indexes = real;
            }
            // After filtering, an empty list also falls back to a full walk. The same happens when
            // indexes is null or on SNMPv1.
            if (indexes != null && indexes.Count > 0 && c.Version != 0) r = GetColumns(c, cols, indexes);
            else r = c.WalkColumns(cols);
            // Samples are keyed by the ifIndex taken from the last OID arc. This works for both
            // the GET and the walk results, because both end in the ifIndex.
            SortedDictionary<int, CounterSample> map = new SortedDictionary<int, CounterSample>();
            Func<VarBind, CounterSample> get = vb =>
            {
                int i = (int)vb.Oid.Last;
                CounterSample s;
                if (!map.TryGetValue(i, out s)) { s = new CounterSample { Index = i }; map[i] = s; }
                return s;
            };
            // Only the octet columns set the HasIn and HasOut flags. ApplySample uses them to
            // ignore partial rows.
            foreach (VarBind vb in r[0]) { var s = get(vb); s.In = vb.ToULong(); s.HasIn = true; }
            foreach (VarBind vb in r[1]) { var s = get(vb); s.Out = vb.ToULong(); s.HasOut = true; }
            foreach (VarBind vb in r[2]) get(vb).Oper = (int)vb.ToLong();
            foreach (VarBind vb in r[3]) get(vb).InErrors = vb.ToULong();
            foreach (VarBind vb in r[4]) get(vb).OutErrors = vb.ToULong();
            foreach (VarBind vb in r[5]) get(vb).InDiscards = vb.ToULong();
            foreach (VarBind vb in r[6]) get(vb).OutDiscards = vb.ToULong();
            // The sorted map makes the returned list ascend by ifIndex.
            return new List<CounterSample>(map.Values);
        }

        /// <summary>
        /// This GETs each column for each index and returns the bindings grouped per column, just
        /// as WalkColumns does. Requests hold up to GetBatchInterfaces interfaces × roots.Length
        /// OIDs. Example: 6 × 7 = 42 bindings per request.
        /// </summary>
        static List<VarBind>[] GetColumns(SnmpClient c, Oid[] roots, ICollection<int> indexes)
        {
            List<VarBind>[] result = new List<VarBind>[roots.Length];
            for (int i = 0; i < roots.Length; i++) result[i] = new List<VarBind>();
            List<int> idx = new List<int>(indexes);
            int batch = GetBatchInterfaces;
            for (int pos = 0; pos < idx.Count; )
            {
                // The last batch may be shorter. Example: 14 indexes with a batch of 6 give
                // requests of 6, 6 and 2.
                int count = Math.Min(batch, idx.Count - pos);
                List<Oid> oids = new List<Oid>();
                // The OIDs are grouped by interface, then by column. Because of that, answer i
                // belongs to column i % roots.Length.
                for (int k = 0; k < count; k++)
                    foreach (Oid root in roots)
                        oids.Add(Oid.Parse(root.ToString() + "." + idx[pos + k]));
                List<VarBind> got;
                // A tooBig error (status 1) halves the batch and retries from the same pos, for
                // example 6, then 3, then 1. Every other error, or tooBig at a batch of 1, is
                // rethrown.
                try { got = c.Get(oids.ToArray()); }
                catch (SnmpErrorException e)
                {
                    // Because pos is not advanced, the retry resends the same interfaces in a
                    // smaller request.
                    if (e.Status == 1 && batch > 1) { batch = Math.Max(1, batch / 2); continue; }
                    throw;
                }
                // The answers are assumed to come in request order. Exception bindings, such as an
                // index that does not exist, are dropped, so that column simply has no row for it.
                for (int i = 0; i < got.Count && i < oids.Count; i++)
                    if (!got[i].IsException) result[i % roots.Length].Add(got[i]);
                // pos moves on only after a successful request. After a halving, the smaller batch
                // size stays for the rest of the loop.
                pos += count;
            }
            return result;
        }

        /// 32-bit counters wrap around every ~4 GiB and the value comes back smaller than before.
        /// The difference is computed modulo 2^32 in that case.
        public static void ApplySample(IDictionary<int, IfInfo> ifaces, List<CounterSample> samples, DateTime t, bool useHC)
        {
            // ApplySample updates each known interface from one poll. Oper status, errors and
            // discards are copied at once. Rates come from octet counters against a baseline:
            // ChangeIn/ChangeOut are the values, ChangeTime is when they were seen, and
            // ChangeObserved tells if the baseline came from a seen change. Samples for unknown
            // indexes are ignored.
            foreach (CounterSample s in samples)
            {
                IfInfo f;
                // Samples for indexes that are not in the dictionary are skipped entirely.
                if (!ifaces.TryGetValue(s.Index, out f)) continue;
                // Oper 0 means no status was read, so the last known status is kept.
                if (s.Oper > 0) f.Oper = s.Oper;
                f.InErrors = s.InErrors; f.OutErrors = s.OutErrors;
                f.InDiscards = s.InDiscards; f.OutDiscards = s.OutDiscards;
                if (!(s.HasIn && s.HasOut)) continue;                    // partial row, would ruin the baseline
                // The first full sample sets an unobserved baseline and produces no rate yet.
                if (!f.HasCounters) { f.HasCounters = true; f.FirstSampleTime = t; Rebase(f, s, t, false); }
                else if (s.In == f.ChangeIn && s.Out == f.ChangeOut)
                {
                    // Same sample: nothing new to see. If it stays unchanged for a while, or if the link is down,
                    // traffic simply drops to zero, instead of keeping the old rate forever on a dead port.
                    DateTime since = f.ChangeObserved ? f.ChangeTime : f.FirstSampleTime;
                    // Example: the counters last changed at t0. A poll at t0+30 s keeps the old
                    // rate, and a poll at t0+60 s sets both rates to 0. A link whose oper status
                    // is not 1 drops to 0 on the first unchanged sample.
                    if ((t - since).TotalSeconds >= IdleSeconds || f.Oper != 1)
                    {
                        f.InBps = 0; f.OutBps = 0; f.HasRate = true;
                    }
                }
                else
                {
                    // A counter can come back smaller than the baseline.
                    bool regressed = s.In < f.ChangeIn || s.Out < f.ChangeOut;
                    // A 32-bit regression falls through to the rate branch, where Delta treats it
                    // as a wrap. With HC counters, a small step back does nothing: the baseline
                    // and the rate stay as they are.
                    if (regressed && useHC)
                    {
                        // A 64-bit counter does not wrap, so only a large step back (a counter reset) re-bases.
                        ulong jn = s.In < f.ChangeIn ? f.ChangeIn - s.In : 0;
                        ulong jo = s.Out < f.ChangeOut ? f.ChangeOut - s.Out : 0;
                        // The threshold is 10^12 octets in either direction. When it is crossed,
                        // the baseline restarts unobserved, so the next change only sets the
                        // timing again.
                        if (jn >= 1000000000000UL || jo >= 1000000000000UL) Rebase(f, s, t, false);
                    }
                    else if (f.ChangeObserved)
                    {
                        // Elapsed time is measured from the last observed change, not from the
                        // previous poll. Polls in which nothing moved therefore stretch the
                        // interval.
                        double elapsed = (t - f.ChangeTime).TotalSeconds;
                        // Over very short intervals the rate is unreliable; the baseline is kept until
                        // enough time has passed.
                        if (elapsed > 0.2)
                        {
                            // Octets are turned into bits per second. Example: a 1,500,000-octet
                            // delta over 10 s gives 1,200,000 bps.
                            double bin = Delta(f.ChangeIn, s.In, useHC) * 8 / elapsed;
                            double bout = Delta(f.ChangeOut, s.Out, useHC) * 8 / elapsed;
                            // Rates above twice the interface speed are thrown away. Example: a
                            // 100 Mb/s port rejects anything over 200,000,000 bps. With no known
                            // speed, there is no cap.
                            double cap = f.SpeedBps > 0 ? f.SpeedBps * 2 : double.MaxValue;
                            // Both directions must pass the cap. Otherwise the previous rates stay
                            // in place.
                            if (bin <= cap && bout <= cap)
                            {
                                f.InBps = bin; f.OutBps = bout; f.HasRate = true;
                            }
                            // The baseline moves forward even when the rate was rejected, so one
                            // bad jump does not carry into the next interval.
                            Rebase(f, s, t, true);
                        }
                    }
                    else { Rebase(f, s, t, true); }
                }
                // The raw octet totals are updated on every full sample, whichever branch ran
                // above.
                f.InOctets = s.In; f.OutOctets = s.Out;
                // History gets a point only after some rate has been set, either a computed one or
                // an idle zero.
                if (f.HasRate) f.AddHistory(t);
            }
        }

        /// <summary>
        /// This records the counters and time as the new baseline. With observed false, the next
        /// differing sample only re-bases and yields no rate.
        /// </summary>
        static void Rebase(IfInfo f, CounterSample s, DateTime t, bool observed)
        {
            f.ChangeIn = s.In; f.ChangeOut = s.Out; f.ChangeTime = t; f.ChangeObserved = observed;
        }

        /// <summary>
        /// This returns how many octets were counted between two readings.
        /// </summary>
        static double Delta(ulong prev, ulong now, bool is64)
        {
            // A normal forward step is returned as the plain difference.
            if (now >= prev) return now - prev;
            // For 32-bit counters that wrapped, the delta counts up to 2^32 and past it. Example:
            // prev 4,294,967,000 and now 200 give 296 + 200 = 496.
            if (!is64 && prev <= 0xFFFFFFFFUL) return now + (4294967296.0 - prev);
            // A 64-bit step back, or a previous value too large for 32 bits, counts as no traffic.
            return 0;
        }

        /// <summary>
        /// This lists every IPv4 address in the address table as [address/prefix, mask, interface
        /// name, interface description]. When the ifIndex is not in byIndex, the name column reads
        /// "ifIndex N" and the description is empty.
        /// </summary>
        public static List<string[]> LoadIpAddresses(SnmpClient c, Dictionary<int, IfInfo> byIndex)
        {
            List<string[]> list = new List<string[]>();
            // In this table the OID suffix after each column is the address itself, which is how
            // masks and interface indexes are joined.
            var rows = c.WalkColumns(Mib.IpAdEntIfIndex, Mib.IpAdEntNetMask);
            Dictionary<string, string> masks = new Dictionary<string, string>();
            foreach (VarBind vb in rows[1]) masks[vb.Oid.Suffix(Mib.IpAdEntNetMask)] = vb.ToDisplay();
            foreach (VarBind vb in rows[0])
            {
                // The address text comes from the OID suffix, not from the value.
                string addr = vb.Oid.Suffix(Mib.IpAdEntIfIndex);
                string mask;
                masks.TryGetValue(addr, out mask);
                int idx = (int)vb.ToLong();
                IfInfo f;
                bool has = byIndex.TryGetValue(idx, out f);
                // Without a matching mask, the address is listed with no prefix length.
                string cidr = mask != null ? "/" + PrefixLength(mask) : "";
                list.Add(new[] { addr + cidr, mask ?? "", has ? f.Name : "ifIndex " + idx, has ? f.Description : "" });
            }
            return list;
        }

        static int PrefixLength(string mask)
        {
            int bits = 0;
            foreach (string octet in mask.Split('.'))
            {
                int v;
                if (!int.TryParse(octet, out v)) return 0;
                for (int i = 7; i >= 0; i--) if ((v & (1 << i)) != 0) bits++;
            }
            return bits;
        }

        /// <summary>
        /// This returns one row per BGP peer: [peer index suffix, state text, remote AS]. The rows
        /// follow the order of the state column.
        /// </summary>
        public static List<string[]> LoadBgpPeers(SnmpClient c)
        {
            // Index 0 is a placeholder, so that states 1 to 6 can index the array directly.
            string[] states = { "", "idle", "connect", "active", "opensent", "openconfirm", "established" };
            List<string[]> list = new List<string[]>();
            var rows = c.WalkColumns(Mib.BgpPeerState, Mib.BgpPeerRemoteAs);
            Dictionary<string, string> asn = new Dictionary<string, string>();
            // The remote AS is keyed by the same suffix as the state column and formatted as an
            // unsigned number.
            foreach (VarBind vb in rows[1]) asn[vb.Oid.Suffix(Mib.BgpPeerRemoteAs)] = vb.ToULong().ToString();
            foreach (VarBind vb in rows[0])
            {
                string idx = vb.Oid.Suffix(Mib.BgpPeerState);
                long st = vb.ToLong();
                string a;
                asn.TryGetValue(idx, out a);
                // A state outside 1 to 6 is shown as its number. A missing AS gives an empty
                // string.
                list.Add(new[] { idx, st >= 1 && st <= 6 ? states[st] : st.ToString(), a ?? "" });
            }
            return list;
        }

        /// <summary>
        /// This maps each entity index to its name. It is used for naming Huawei entities, entity
        /// sensors and Huawei optics.
        /// </summary>
        public static Dictionary<int, string> LoadEntityNames(SnmpClient c)
        {
            Dictionary<int, string> d = new Dictionary<int, string>();
            // When an index repeats, the later row replaces the earlier name.
            foreach (VarBind vb in c.Walk(Mib.EntPhysicalName)) d[(int)vb.Oid.Last] = vb.ToText();
            return d;
        }

        /// <summary>
        /// The vendor comes from the enterprise arc of sysObjectID first, then from sysDescr text.
        /// Example: "1.3.6.1.4.1.14988.1" gives enterprise "14988", name "MikroTik" and
        /// Vendor.MikroTik.
        /// </summary>
        public static Vendor DetectVendor(string sysObjectId, string sysDescr, out string name)
        {
            name = "";
            Oid oid;
            // Length > 6 ensures that Parts[6], the seventh arc, exists.
            if (Oid.TryParse(sysObjectId, out oid) && oid.StartsWith(Oid.Parse("1.3.6.1.4.1")) && oid.Length > 6)
            {
                // The enterprise arc is the zero-based seventh part. An unknown number becomes a
                // name such as "Enterprise 12345".
                string ent = oid.Parts[6].ToString();
                if (!Enterprises.TryGetValue(ent, out name)) name = "Enterprise " + ent;
                // The UFiber root is checked before the plain enterprise numbers, so it wins over
                // any other match on the same enterprise and replaces the name.
                if (oid.StartsWith(Mib.UfiberRoot)) { name = "Ubiquiti UFiber"; return Vendor.UFiber; }
                if (ent == "2011") return Vendor.Huawei;
                if (ent == "14988") return Vendor.MikroTik;
                if (ent == "41112") return Vendor.Ubiquiti;
                if (ent == "43356") return Vendor.Mimosa;
                if (ent == "3709") return Vendor.Datacom;
            }
            // These sysDescr checks run only when no enterprise match returned above. They also
            // overwrite any name that came from the enterprise map.
            if (sysDescr.IndexOf("Huawei", StringComparison.OrdinalIgnoreCase) >= 0) { name = "Huawei"; return Vendor.Huawei; }
            if (sysDescr.StartsWith("RouterOS", StringComparison.OrdinalIgnoreCase)) { name = "MikroTik"; return Vendor.MikroTik; }
            return Vendor.Generic;
        }

        /// CPU load and memory come from HOST-RESOURCES-MIB (and UCD-SNMP memory where available);
        /// temperature, fans, voltages and PSUs are read from vendor tables or ENTITY-SENSOR.
        public static HealthSnapshot LoadHealth(SnmpClient c, DeviceInfo dev)
        {
            // The vendor paths are tried in order. Huawei returns when entity rows were found, and
            // Datacom returns when LoadDatacomHealth succeeds. Mimosa always returns here.
            // Everything else takes the generic path: host resources, UCD memory, then vendor or
            // entity sensors. Health values of -1 mean unknown.
            HealthSnapshot snap = new HealthSnapshot();
            if (dev.Vendor == Vendor.Huawei)
            {
                snap.Health = LoadHuaweiHealth(c, dev.EntityNames);
                if (snap.Health.Count > 0) return snap;
            }
            // When LoadDatacomHealth returns false, anything it already added to snap stays. The
            // generic path then appends to the same snapshot.
            if (dev.Vendor == Vendor.Datacom && LoadDatacomHealth(c, snap)) return snap;
            if (dev.Vendor == Vendor.Mimosa)
            {
                foreach (VarBind vb in c.Get(Mib.MimosaTemperature))
                    if (!vb.IsException)
                    {
                        // The temperature is given in tenths of a degree. Example: 452 gives 45.2
                        // °C, and the health row rounds it to 45.
                        double temp = vb.ToLong() / 10.0;
                        snap.Sensors.Add(new SensorInfo { Name = "Temperatura interna", Kind = "temperature", Unit = "°C", Value = temp });
                        snap.Health.Add(new HealthInfo { Name = "Sistema", Cpu = -1, Memory = -1, Temperature = (long)Math.Round(temp) });
                    }
                return snap;
            }
            // Cpu, Memory and Temperature start at -1. The row is added only if at least one of
            // them gets a real value.
            HealthInfo g = new HealthInfo { Name = "Sistema", Cpu = -1, Memory = -1, Temperature = -1 };
            List<VarBind> cpu = c.Walk(Mib.HrProcessorLoad);
            if (cpu.Count > 0)
            {
                long sum = 0, max = 0;
                foreach (VarBind vb in cpu) { long v = vb.ToLong(); sum += v; max = Math.Max(max, v); }
                // The average load is taken across all processor rows. Example: loads 10, 30 and
                // 50 give Cpu 30, CpuMax 50 and CpuCores 3.
                g.Cpu = (long)Math.Round((double)sum / cpu.Count);
                g.CpuMax = max;
                g.CpuCores = cpu.Count;
            }
            var st = c.WalkColumns(Mib.HrStorageType, Mib.HrStorageDescr, Mib.HrStorageUnits, Mib.HrStorageSize, Mib.HrStorageUsed);
            SortedDictionary<uint, StorageInfo> areas = new SortedDictionary<uint, StorageInfo>();
            Dictionary<uint, double> unit = new Dictionary<uint, double>();
            Dictionary<uint, string> kind = new Dictionary<uint, string>();
            // The storage type is compared as display text against the RAM and fixed-disk type
            // OIDs. Every other type, such as virtual memory, is skipped.
            foreach (VarBind vb in st[0]) kind[vb.Oid.Last] = vb.ToDisplay();
            foreach (VarBind vb in st[2]) unit[vb.Oid.Last] = vb.ToULong();
            foreach (VarBind vb in st[1])
            {
                string k;
                kind.TryGetValue(vb.Oid.Last, out k);
                if (k != Mib.HrStorageRam && k != Mib.HrStorageFixedDisk) continue;
                // An area is created only for rows whose description and type both match. Size and
                // used rows for other indexes are ignored later.
                areas[vb.Oid.Last] = new StorageInfo { Name = vb.ToText(), IsRam = k == Mib.HrStorageRam };
            }
            // Bytes are units × allocation unit size. Example: 1,000,000 units of 4096 bytes give
            // 4,096,000,000 bytes. A missing unit size counts as 1.
            foreach (VarBind vb in st[3]) { StorageInfo s; if (areas.TryGetValue(vb.Oid.Last, out s)) s.SizeBytes = vb.ToULong() * (unit.TryGetValue(vb.Oid.Last, out double u) ? u : 1); }
            foreach (VarBind vb in st[4]) { StorageInfo s; if (areas.TryGetValue(vb.Oid.Last, out s)) s.UsedBytes = vb.ToULong() * (unit.TryGetValue(vb.Oid.Last, out double u) ? u : 1); }
            StorageInfo ucdRam = null;
            var ucd = c.Get(Mib.UcdMemTotal, Mib.UcdMemAvail, Mib.UcdMemBuffer, Mib.UcdMemCached);
            // This requires four bindings, in request order, with a real total and an available
            // value. The buffer and cache values are optional.
            if (ucd.Count == 4 && !ucd[0].IsException && !ucd[1].IsException && ucd[0].ToULong() > 0)
            {
                // UCD memory values are in kilobytes. Used memory is the total minus the
                // available, buffer and cached amounts.
                double total = ucd[0].ToULong(), avail = ucd[1].ToULong();
                for (int i = 2; i < 4; i++) if (!ucd[i].IsException) avail += ucd[i].ToULong();
                // Example: total 1,000,000, available 200,000, buffers 50,000 and cached 250,000
                // give 500,000 KiB used, which is 50%. The result is clamped at 0 when the sum
                // exceeds the total.
                ucdRam = new StorageInfo { Name = "memória (sem buffers/cache)", IsRam = true, SizeBytes = total * 1024, UsedBytes = Math.Max(0, total - avail) * 1024 };
                dev.HasUcdMemory = true;
            }
            // When UCD memory exists, it sets the Memory percentage first, and the hrStorage RAM
            // areas are left out below.
            if (ucdRam != null) { snap.Storage.Add(ucdRam); g.Memory = (long)Math.Round(ucdRam.Percent); }
            // Areas of size 0 are dropped. Otherwise Memory falls back to the first RAM area in
            // index order.
            foreach (StorageInfo s in areas.Values)
                if (s.SizeBytes > 0 && !(s.IsRam && ucdRam != null)) { snap.Storage.Add(s); if (s.IsRam && g.Memory < 0) g.Memory = (long)Math.Round(s.Percent); }

            if (dev.Vendor == Vendor.Ubiquiti)
            {
                // airOS publishes memory and the load average in the Frogfoot resources MIB.
                var mem = c.Get(Mib.FfMemTotal, Mib.FfMemFree, Mib.FfMemBuffer, Mib.FfMemCache);
                // The Frogfoot figures replace any Memory percentage computed above, and they add
                // a separate RAM entry.
                if (mem.Count == 4 && !mem[0].IsException && mem[0].ToULong() > 0)
                {
                    // Free, buffer and cache together count as unused. Example: total 100,000 KiB
                    // with 20,000, 10,000 and 30,000 gives 40,000 KiB used.
                    double total = mem[0].ToULong(), used = 0;
                    for (int i = 1; i < 4; i++) if (!mem[i].IsException) used += mem[i].ToULong();
                    StorageInfo ff = new StorageInfo { Name = "memória", IsRam = true, SizeBytes = total * 1024,
                        UsedBytes = Math.Max(0, total - used) * 1024 };
                    snap.Storage.Add(ff);
                    g.Memory = (long)Math.Round(ff.Percent);
                }
                string[] window = { "1 min", "5 min", "15 min" };
                List<VarBind> load = c.Walk(Mib.FfLoadValue);
                // The load values are read in walk order and labelled 1, 5 and 15 minutes by
                // position, divided by 100. Example: 125 gives 1.25. Rows past the third are
                // ignored.
                for (int i = 0; i < load.Count && i < 3; i++)
                    snap.Sensors.Add(new SensorInfo { Name = "Carga média " + window[i], Kind = "load", Value = load[i].ToULong() / 100.0 });
            }
            else if (dev.Vendor == Vendor.UFiber) LoadUFiberSensors(c, snap);
            else snap.Sensors.AddRange(dev.Vendor == Vendor.MikroTik ? LoadMikroTikSensors(c) : LoadEntitySensors(c, dev.EntityNames));

            // The device temperature is the highest temperature sensor, rounded. It stays -1 when
            // no temperature sensor exists.
            foreach (SensorInfo s in snap.Sensors)                       // device-wide temperature
                if (s.Kind == "temperature") g.Temperature = Math.Max(g.Temperature, (long)Math.Round(s.Value));
            if (g.Cpu >= 0 || g.Memory >= 0 || g.Temperature >= 0) snap.Health.Add(g);
            return snap;
        }

        /// Unlike the entity MIB, the board only reports the current value of each gauge; the minimum and
        /// maximum limits are not published.
        static List<SensorInfo> LoadMikroTikSensors(SnmpClient c)
        {
            // Gauge names, values and units are joined by the last OID arc. A name row without
            // both a value and a unit is skipped. The fallback temperatures are used only when no
            // gauge row survived.
            List<SensorInfo> list = new List<SensorInfo>();
            var rows = c.WalkColumns(Mib.MtxrGaugeName, Mib.MtxrGaugeValue, Mib.MtxrGaugeUnit);
            Dictionary<uint, long> values = new Dictionary<uint, long>(), units = new Dictionary<uint, long>();
            foreach (VarBind vb in rows[1]) values[vb.Oid.Last] = vb.ToLong();
            foreach (VarBind vb in rows[2]) units[vb.Oid.Last] = vb.ToLong();
            foreach (VarBind vb in rows[0])
            {
                long raw, unit;
                if (!values.TryGetValue(vb.Oid.Last, out raw) || !units.TryGetValue(vb.Oid.Last, out unit)) continue;
                string name = vb.ToText();
                SensorInfo s = new SensorInfo { Name = name };
                // Example: a raw value of 245 with unit 3 gives 24.5 V. Temperatures and fan
                // speeds are used as they stand.
                switch (unit)
                {
                    case 1: s.Kind = "temperature"; s.Unit = "°C"; s.Value = raw; break;
                    case 2: s.Kind = "fan"; s.Unit = "rpm"; s.Value = raw; break;
                    case 3: s.Kind = "voltage"; s.Unit = "V"; s.Value = raw / 10.0; break;
                    case 4: s.Kind = "current"; s.Unit = "A"; s.Value = raw / 10.0; break;
                    case 5: s.Kind = "power"; s.Unit = "W"; s.Value = raw / 10.0; break;
                    default:
                        s.Value = raw;
                        // For unknown units, a gauge whose name starts with "psu" counts as a
                        // power supply, and a raw value of 0 marks it as failed. Every other gauge
                        // becomes a plain status value.
                        if (name.StartsWith("psu", StringComparison.OrdinalIgnoreCase)) { s.Kind = "psu"; s.IsFailure = raw == 0; }
                        else s.Kind = "status";
                        break;
                }
                list.Add(s);
            }
            // The fallback temperatures are in tenths of a degree. Only INTEGER values are used.
            if (list.Count == 0)                               // no gauge table, only the overall temperatures
            {
                foreach (VarBind vb in c.Get(Mib.MtxrHlTemperature, Mib.MtxrHlProcessorTemperature))
                    if (!vb.IsException && vb.Type == AsnType.Integer)
                    {
                        // The processor temperature and the overall temperature are told apart by
                        // OID. Example: 420 gives 42.0 °C.
                        bool cpu = vb.Oid.ToString() == Mib.MtxrHlProcessorTemperature.ToString();
                        list.Add(new SensorInfo { Name = cpu ? "cpu-temperature" : "temperature", Kind = "temperature", Unit = "°C", Value = vb.ToLong() / 10.0 });
                    }
            }
            return list;
        }

        /// ENTITY-SENSOR: every sensor carries a type, a scale, a precision and a value. Rows without a
        /// value are skipped.
        static List<SensorInfo> LoadEntitySensors(SnmpClient c, Dictionary<int, string> entNames)
        {
            // The value is raw × 10^-precision × 10^(3·(scale−9)), so scale 9 means plain units.
            // Example: raw 3312 with precision 3 and scale 9 gives 3.312, rounded to 3.31. A
            // missing scale counts as 9, and a missing precision as 0.
            List<SensorInfo> list = new List<SensorInfo>();
            var rows = c.WalkColumns(Mib.EntSensorType, Mib.EntSensorScale, Mib.EntSensorPrecision, Mib.EntSensorValue);
            Dictionary<uint, long> scale = new Dictionary<uint, long>();
            Dictionary<uint, long> precision = new Dictionary<uint, long>();
            Dictionary<uint, long> value = new Dictionary<uint, long>();
            foreach (VarBind vb in rows[1]) scale[vb.Oid.Last] = vb.ToLong();
            foreach (VarBind vb in rows[2]) precision[vb.Oid.Last] = vb.ToLong();
            foreach (VarBind vb in rows[3]) value[vb.Oid.Last] = vb.ToLong();
            foreach (VarBind vb in rows[0])
            {
                long t = vb.ToLong();
                long raw;
                if (!value.TryGetValue(vb.Oid.Last, out raw)) continue;
                long p;
                if (!scale.TryGetValue(vb.Oid.Last, out p)) p = 9;
                long pr;
                if (!precision.TryGetValue(vb.Oid.Last, out pr)) pr = 0;
                double v = raw * Math.Pow(10, -pr) * Math.Pow(10, 3 * (p - 9));
                string k, u;
                // Only the sensor types listed here are kept. Any other type skips the row, and
                // the continue moves on to the next row.
                switch (t)
                {
                    case 8: k = "temperature"; u = "°C"; break;
                    case 10: k = "fan"; u = "rpm"; break;
                    case 3: case 4: k = "voltage"; u = "V"; break;
                    case 5: k = "current"; u = "A"; break;
                    case 6: k = "power"; u = "W"; break;
                    case 14: k = "dbm"; u = "dBm"; break;
                    default: continue;
                }
                string name;
                // The entity name is looked up by sensor index. A missing or empty name becomes
                // "Sensor N".
                if (!entNames.TryGetValue((int)vb.Oid.Last, out name) || name.Length == 0) name = "Sensor " + vb.Oid.Last;
                list.Add(new SensorInfo { Name = name, Kind = k, Unit = u, Value = Math.Round(v, 2) });
                // The loop stops after 300 kept sensors, not 300 rows read.
                if (list.Count >= 300) break;                 // protection against agents with very large modular tables
            }
            return list;
        }

        static bool LoadDatacomHealth(SnmpClient c, HealthSnapshot s)
        {
            // This fills one Datacom health row and its sensors into s. It returns false when CPU,
            // memory and temperature are all unknown, and LoadHealth then falls back to the
            // generic path.
            HealthInfo h = new HealthInfo { Name = "Sistema", Cpu = -1, Memory = -1, Temperature = -1 };
            var cpu = c.Walk(Mib.DmosCpuLoad);
            if (cpu.Count > 0)
            {
                long sum = 0, max = 0;
                foreach (VarBind vb in cpu) { sum += vb.ToLong(); max = Math.Max(max, vb.ToLong()); }
                h.Cpu = (long)Math.Round((double)sum / cpu.Count);
                // CpuMax and CpuCores are set only when more than one CPU row exists. A single row
                // gives only the average.
                if (cpu.Count > 1) { h.CpuMax = max; h.CpuCores = cpu.Count; }
            }
            var mem = c.WalkColumns(Mib.DmosMemTotal, Mib.DmosMemUsed);
            // Memory uses the first row of each column and takes the values as bytes, without
            // scaling.
            if (mem[0].Count > 0 && mem[1].Count > 0 && mem[0][0].ToULong() > 0)
            {
                StorageInfo ram = new StorageInfo { Name = "memória", IsRam = true, SizeBytes = mem[0][0].ToULong(), UsedBytes = mem[1][0].ToULong() };
                s.Storage.Add(ram);
                h.Memory = (long)Math.Round(ram.Percent);
            }
            var sens = c.WalkColumns(Mib.DmosSensorName, Mib.DmosSensorValue, Mib.DmosSensorLimit);
            Dictionary<string, long> values = new Dictionary<string, long>(), limits = new Dictionary<string, long>();
            foreach (VarBind v in sens[1]) values[v.Oid.Suffix(Mib.DmosSensorValue)] = v.ToLong();
            foreach (VarBind v in sens[2]) limits[v.Oid.Suffix(Mib.DmosSensorLimit)] = v.ToLong();
            foreach (VarBind n in sens[0])                 // tenths of a degree Celsius
            {
                string i = n.Oid.Suffix(Mib.DmosSensorName);
                long raw;
                if (!values.TryGetValue(i, out raw)) continue;
                SensorInfo sf = new SensorInfo { Name = n.ToText(), Kind = "temperature", Unit = "°C", Value = raw / 10.0 };
                long lim;
                // Example: raw 650 with limit 800 gives 65.0 °C, the name suffix "(limite 80 °C)"
                // and no failure. A limit of 0 or less is ignored.
                if (limits.TryGetValue(i, out lim) && lim > 0) { sf.Name += "  (limite " + (lim / 10.0).ToString("0") + " °C)"; sf.IsFailure = raw >= lim; }
                s.Sensors.Add(sf);
                // The device temperature is the highest sensor, rounded from tenths.
                h.Temperature = Math.Max(h.Temperature, (long)Math.Round(raw / 10.0));
            }
            var fanRows = c.WalkColumns(Mib.DmosFanName, Mib.DmosFanSpeed);   // fans
            Dictionary<string, long> fans = new Dictionary<string, long>();
            foreach (VarBind v in fanRows[1]) fans[v.Oid.Suffix(Mib.DmosFanSpeed)] = v.ToLong();
            foreach (VarBind n in fanRows[0])
            {
                long rpm;
                // Fan names and speeds are joined by the full OID suffix. Names without a speed
                // are skipped.
                if (fans.TryGetValue(n.Oid.Suffix(Mib.DmosFanName), out rpm))
                    s.Sensors.Add(new SensorInfo { Name = n.ToText(), Kind = "fan", Unit = "rpm", Value = rpm });
            }
            // Fan sensors added above stay in s even when this returns false.
            if (h.Cpu < 0 && h.Memory < 0 && h.Temperature < 0) return false;
            s.Health.Add(h);
            return true;
        }

        /// Transceiver data lives in separate tables keyed by ifIndex.
        public static List<OpticalInfo> LoadDatacomOptics(SnmpClient c, DeviceInfo dev)
        {
            // Entries are created on demand for any ifIndex that appears in a column. The
            // interface name is used when the ifIndex is known, otherwise "ifIndex N".
            SortedDictionary<int, OpticalInfo> d = new SortedDictionary<int, OpticalInfo>();
            Dictionary<int, string> names = new Dictionary<int, string>();
            foreach (IfInfo f in dev.Interfaces) names[f.Index] = f.Name;
            Func<int, OpticalInfo> get = idx =>
            {
                OpticalInfo o;
                if (!d.TryGetValue(idx, out o))
                {
                    string nm;
                    // PowerUnit 2 makes OpticalPower read Rx and Tx as hundredths of dBm.
                    o = new OpticalInfo { EntityIndex = idx, Vendor = Vendor.Datacom, PowerUnit = 2, Name = names.TryGetValue(idx, out nm) ? nm : "ifIndex " + idx };
                    d[idx] = o;
                }
                return o;
            };
            var ids = c.WalkColumns(Mib.DmosSfpType, Mib.DmosSfpVendor, Mib.DmosSfpPartNumber, Mib.DmosSfpWavelength);
            foreach (VarBind v in ids[1]) get((int)v.Oid.Last).Module = v.ToText();
            // The module text is the vendor followed by the part number. Example: "AB" and "X1"
            // give "AB X1".
            foreach (VarBind v in ids[2]) { OpticalInfo o = get((int)v.Oid.Last); o.Module = (o.Module + " " + v.ToText()).Trim(); }
            foreach (VarBind v in ids[3])
            {
                Match m = Regex.Match(v.ToText(), @"\d+");
                // The first run of digits becomes the wavelength. Example: "1310nm" gives 1310.
                if (m.Success) get((int)v.Oid.Last).WaveLength = long.Parse(m.Value);
            }
            var levels = c.WalkColumns(Mib.DmosSfpTemperature, Mib.DmosSfpVoltage);
            // The raw temperature is divided by 100 and rounded. Example: 4567 gives 46.
            foreach (VarBind v in levels[0]) get((int)v.Oid.Last).Temperature = (long)Math.Round(v.ToLong() / 100.0);
            foreach (VarBind v in levels[1]) get((int)v.Oid.Last).Voltage = v.ToLong() * 10;
            var diag = c.WalkColumns(Mib.DmosSfpRx, Mib.DmosSfpTx, Mib.DmosSfpBias);    // indexed by ifIndex and lane; lane 1 is read
            for (int k = 0; k < 3; k++)
                foreach (VarBind v in diag[k])
                    if (v.Oid.Last == 1)
                    {
                        // For lane rows, the ifIndex is the second-to-last arc, because the last
                        // arc is the lane.
                        OpticalInfo o = get((int)v.Oid.Parts[v.Oid.Length - 2]);
                        if (k == 0) o.Rx = v.ToLong();
                        else if (k == 1) o.Tx = v.ToLong();
                        else o.Bias = v.ToLong();
                    }
            return new List<OpticalInfo>(d.Values);
        }

        /// GPON: the PON ports with their ONU counts, and per-ONU data where the OLT publishes it.
        /// On vendors that do not publish the MIB, the lists simply stay empty.
        public static List<PonPort> LoadPon(SnmpClient c, DeviceInfo dev, out List<OnuInfo> onus)
        {
            // Only UFiber and Datacom fill PON data. For every other vendor, both the ports and
            // the ONU list come back empty, and no SNMP traffic is sent.
            onus = new List<OnuInfo>();
            if (dev.Vendor == Vendor.UFiber) return LoadUFiberPon(c, out onus);
            List<PonPort> ports = new List<PonPort>();
            if (dev.Vendor != Vendor.Datacom) return ports;
            var cols = c.WalkColumns(Mib.DmosPonName, Mib.DmosPonTotal, Mib.DmosPonOnline, Mib.DmosPonOffline);
            Dictionary<uint, PonPort> map = new Dictionary<uint, PonPort>();
            // Ports are created only from the name column, in walk order. Count rows for indexes
            // without a name are ignored below.
            foreach (VarBind v in cols[0]) { var p = new PonPort { IfIndex = (int)v.Oid.Last, Name = v.ToText() }; map[v.Oid.Last] = p; ports.Add(p); }
            for (int k = 1; k <= 3; k++)
                foreach (VarBind v in cols[k])
                {
                    PonPort p; if (!map.TryGetValue(v.Oid.Last, out p)) continue;
                    // Column 1 holds the total, column 2 the online count and column 3 the offline
                    // count. Each is matched by the last OID arc.
                    if (k == 1) p.Total = v.ToLong(); else if (k == 2) p.Online = v.ToLong(); else p.Offline = v.ToLong();
                }
            return ports;
        }

        static List<PonPort> LoadUFiberPon(SnmpClient c, out List<OnuInfo> onus)
        {
            // This builds the ONU list from the ONU table, then makes a PonPort for each UFiber
            // port named "ponN". Each port's counts come from the ONUs whose Port equals N.
            onus = new List<OnuInfo>();
            Oid[] cols = { Mib.UfOnuSerial, Mib.UfOnuName, Mib.UfOnuStatus, Mib.UfOnuModel, Mib.UfOnuPort,
                Mib.UfOnuUptime, Mib.UfOnuDistance, Mib.UfOnuRx, Mib.UfOnuTxBytes, Mib.UfOnuRxBytes };
            var rows = c.WalkColumns(cols);
            var map = new Dictionary<string, OnuInfo>();
            for (int k = 0; k < cols.Length; k++)
                foreach (VarBind v in rows[k])
                {
                    // ONUs are keyed by the full OID suffix after each column. An ONU is created
                    // on first sight in any column, so the list keeps that first-seen order.
                    string idx = v.Oid.Suffix(cols[k]);
                    OnuInfo o; if (!map.TryGetValue(idx, out o)) { o = new OnuInfo(); map[idx] = o; onus.Add(o); }
                    switch (k)
                    {
                        case 0: o.Serial = v.ToText(); break;
                        case 1: o.Name = v.ToText(); break;
                        // Only status 1 counts as online. Any other value counts the ONU as
                        // offline in the port totals.
                        case 2: o.Online = v.ToLong() == 1; break;
                        case 3: o.Model = v.ToText(); break;
                        case 4: o.Port = (int)v.ToLong(); break;
                        case 5: o.ConnTicks = v.ToULong(); break;
                        case 6: o.Distance = v.ToLong(); break;
                        case 7: o.Signal = v.ToLong(); break;
                        case 8: o.TxBytes = v.ToULong(); break;
                        case 9: o.RxBytes = v.ToULong(); break;
                    }
                }
            // port status and SFP module of each PON port come from the port table
            var ports = new List<PonPort>();
            var prt = c.WalkColumns(Mib.UfPortName, Mib.UfPortStatus, Mib.UfPortSfpVendor, Mib.UfPortSfpModel);
            Dictionary<uint, long> oper = new Dictionary<uint, long>();
            Dictionary<uint, string> svendor = new Dictionary<uint, string>();
            Dictionary<uint, string> smodel = new Dictionary<uint, string>();
            foreach (VarBind v in prt[1]) oper[v.Oid.Last] = v.ToLong();
            foreach (VarBind v in prt[2]) svendor[v.Oid.Last] = v.ToText();
            foreach (VarBind v in prt[3]) smodel[v.Oid.Last] = v.ToText();
            foreach (VarBind v in prt[0])                  // only the PON ports (ponN)
            {
                string nm = v.ToText();
                Match m = Regex.Match(nm, @"^pon(\d+)$", RegexOptions.IgnoreCase);
                if (!m.Success) continue;
                // Example: "pon2" gives pidx 2, and only ONUs whose Port is 2 are counted for it.
                int pidx = int.Parse(m.Groups[1].Value);
                // The port uses the same pseudo index as LoadUFiberPorts. It counts as up when the
                // status is missing or equal to 1.
                var p = new PonPort { IfIndex = PseudoIndexBase + (int)v.Oid.Last, Name = nm,
                    Up = !oper.TryGetValue(v.Oid.Last, out long st) || st == 1,
                    Module = ((svendor.TryGetValue(v.Oid.Last, out string a) ? a : "") + " " +
                              (smodel.TryGetValue(v.Oid.Last, out string b) ? b : "")).Trim() };
                // Each ONU on the port adds to Total and to exactly one of Online or Offline.
                foreach (OnuInfo o in onus)
                    if (o.Port == pidx) { p.Total++; if (o.Online) p.Online++; else p.Offline++; }
                ports.Add(p);
            }
            return ports;
        }

        /// <summary>
        /// This adds the UFiber temperature, fan and PSU readings to s. Sensor names are numbered
        /// from the last OID arc plus one, so arc 0 becomes "… 1".
        /// </summary>
        static void LoadUFiberSensors(SnmpClient c, HealthSnapshot s)
        {
            var rows = c.WalkColumns(Mib.UfTemperature, Mib.UfFanSpeed, Mib.UfPsuPresent, Mib.UfPsuStatus);
            foreach (VarBind v in rows[0])
                s.Sensors.Add(new SensorInfo { Name = "Temperatura " + (v.Oid.Last + 1), Kind = "temperature", Unit = "°C", Value = Math.Round(v.ToLong() / 1000.0, 1, MidpointRounding.AwayFromZero) });
            foreach (VarBind v in rows[1])
                s.Sensors.Add(new SensorInfo { Name = "Ventilador " + (v.Oid.Last + 1), Kind = "fan", Unit = "rpm", Value = v.ToLong() });
            Dictionary<uint, long> present = new Dictionary<uint, long>();
            foreach (VarBind v in rows[2]) present[v.Oid.Last] = v.ToLong();
            long pres;
            foreach (VarBind v in rows[3])                  // PSUs that are present, or whose presence is unknown
                if (!present.TryGetValue(v.Oid.Last, out pres) || pres == 1)
                    s.Sensors.Add(new SensorInfo { Name = "psu" + (v.Oid.Last + 1), Kind = "psu", Value = v.ToLong(), IsFailure = v.ToLong() != 1 });
        }

        /// Wireless state of Mimosa and Ubiquiti radios, with the associated stations.
        public static WirelessInfo LoadWireless(SnmpClient c, DeviceInfo dev)
        {
            // Only Mimosa and Ubiquiti are handled. Other vendors, and Ubiquiti devices with no
            // SSID row, get null.
            if (dev.Vendor == Vendor.Mimosa) return LoadMimosaWireless(c);
            if (dev.Vendor != Vendor.Ubiquiti) return null;
            var wl = c.WalkColumns(Mib.UbntWlSsid, Mib.UbntWlApMac, Mib.UbntWlSignal, Mib.UbntWlCcq, Mib.UbntWlNoise,
                Mib.UbntWlTxRate, Mib.UbntWlRxRate, Mib.UbntWlSecurity, Mib.UbntWlChanWidth, Mib.UbntWlStaCount);
            if (wl[0].Count == 0) return null;
            // Only the first row of every column is used. The interface index of the first SSID
            // row identifies the radio.
            WirelessInfo w = new WirelessInfo { IfIndex = (int)wl[0][0].Oid.Last, Ssid = wl[0][0].ToText() };
            Func<int, VarBind> first = i => wl[i].Count > 0 ? wl[i][0] : null;
            if (first(1) != null) w.ApMac = first(1).ToText();
            if (first(2) != null) w.Signal = first(2).ToLong();
            if (first(3) != null) w.Ccq = first(3).ToLong();
            if (first(4) != null) w.Noise = first(4).ToLong();
            if (first(5) != null) w.TxRate = first(5).ToLong();
            if (first(6) != null) w.RxRate = first(6).ToLong();
            if (first(7) != null) w.Security = first(7).ToText();
            if (first(8) != null) w.ChannelWidth = first(8).ToLong();
            if (first(9) != null) w.StationCount = first(9).ToLong();

            var radio = c.WalkColumns(Mib.UbntRadioMode, Mib.UbntRadioFreq, Mib.UbntRadioTxPower, Mib.UbntRadioDistance,
                Mib.UbntRadioAntenna, Mib.UbntAirMaxEnabled, Mib.UbntAirMaxQuality, Mib.UbntAirMaxCapacity);
            string[] modes = { "", "Estação (cliente)", "Access Point", "AP repetidor", "Access Point WDS" };
            if (radio[0].Count > 0)
            {
                long mode = radio[0][0].ToLong();
                // Modes 1 to 4 get a label. Any other value is shown as its number.
                w.Mode = mode >= 1 && mode <= 4 ? modes[mode] : mode.ToString();
            }
            if (radio[1].Count > 0) w.Frequency = radio[1][0].ToLong();
            if (radio[2].Count > 0) w.TxPower = radio[2][0].ToLong();
            if (radio[3].Count > 0) w.Distance = radio[3][0].ToLong();
            if (radio[4].Count > 0) w.Antenna = radio[4][0].ToText();
            if (radio[5].Count > 0) w.AirMaxEnabled = radio[5][0].ToLong() == 1;
            if (radio[6].Count > 0) w.AirMaxQuality = radio[6][0].ToLong();
            if (radio[7].Count > 0) w.AirMaxCapacity = radio[7][0].ToLong();

            int major;
            // This reads the leading digits of dev.Version. Example: "8.7.1 (XW)" gives 8 and sets
            // AirOs8, while "6.3.6" does not.
            w.AirOs8 = int.TryParse(Regex.Match(dev.Version, @"^\d+").Value, out major) && major >= 8;

            Oid[] cols = { Mib.UbntStaMac, Mib.UbntStaName, Mib.UbntStaSignal, Mib.UbntStaNoise, Mib.UbntStaDistance,
                Mib.UbntStaCcq, Mib.UbntStaAmQuality, Mib.UbntStaAmCapacity, Mib.UbntStaLastIp, Mib.UbntStaTxRate,
                Mib.UbntStaRxRate, Mib.UbntStaTxBytes, Mib.UbntStaRxBytes, Mib.UbntStaConnTime, Mib.UbntStaCinr,
                Mib.UbntStaTxCapacity, Mib.UbntStaRxCapacity, Mib.UbntStaTxAirtime, Mib.UbntStaRxAirtime };
            var rows = c.WalkColumns(cols);
            var map = new Dictionary<string, WirelessStation>();
            for (int k = 0; k < cols.Length; k++)
                foreach (VarBind v in rows[k])
                {
                    // Stations are keyed by the full OID suffix after each column. A station is
                    // created on first sight in any column, and the list keeps that first-seen
                    // order.
                    string idx = v.Oid.Suffix(cols[k]);
                    WirelessStation s; if (!map.TryGetValue(idx, out s)) { s = new WirelessStation(); map[idx] = s; w.Stations.Add(s); }
                    switch (k)
                    {
                        case 0: s.Mac = v.ToText(); break;
                        case 1: s.Name = v.ToText(); break;
                        case 2: s.Signal = v.ToLong(); break;
                        case 3: s.Noise = v.ToLong(); break;
                        case 4: s.Distance = v.ToLong(); break;
                        case 5: s.Ccq = v.ToLong(); break;
                        case 6: s.AmQuality = v.ToLong(); break;
                        case 7: s.AmCapacity = v.ToLong(); break;
                        // The last IP uses display formatting, unlike the text fields around it.
                        case 8: s.LastIp = v.ToDisplay(); break;
                        case 9: s.TxRate = v.ToLong(); break;
                        case 10: s.RxRate = v.ToLong(); break;
                        case 11: s.TxBytes = v.ToULong(); break;
                        case 12: s.RxBytes = v.ToULong(); break;
                        case 13: s.ConnTicks = v.ToULong(); break;
                        case 14: s.Cinr = v.ToLong(); break;
                        case 15: s.TxCapacity = v.ToLong(); break;
                        case 16: s.RxCapacity = v.ToLong(); break;
                        case 17: s.TxAirtime = v.ToLong(); break;
                        case 18: s.RxAirtime = v.ToLong(); break;
                    }
                }
            // On airOS 8 or later, CCQ and the airMax quality and capacity values are set to -1
            // for the interface and for every station.
            if (w.AirOs8)
            {
                w.Ccq = -1; w.AirMaxQuality = -1; w.AirMaxCapacity = -1;
                foreach (WirelessStation s in w.Stations) { s.Ccq = -1; s.AmQuality = -1; s.AmCapacity = -1; }
            }
            return w;
        }

        /// <summary>
        /// Per-chain readings are averaged into the signal, noise and SNR. Link and channel details
        /// come from a GET and from walks. Null is returned when no chain rows exist.
        /// </summary>
        static WirelessInfo LoadMimosaWireless(SnmpClient c)
        {
            var ch = c.WalkColumns(Mib.MimosaChainRx, Mib.MimosaChainNoise, Mib.MimosaChainSnr);
            if (ch[0].Count == 0) return null;                 // no radio chains
            WirelessInfo w = new WirelessInfo { Vendor = Vendor.Mimosa, Mode = "Ponto a ponto (Mimosa)", SecurityKnown = false };
            double sig = 0, nos = 0, snr = 0;
            for (int i = 0; i < ch[0].Count; i++)
            {
                // Chain values are given in tenths. Example: -512 gives -51.2 dBm. A missing noise
                // or SNR row for a chain counts as 0 in the average.
                double rx = ch[0][i].ToLong() / 10.0;
                double no = i < ch[1].Count ? ch[1][i].ToLong() / 10.0 : 0;
                double sn = i < ch[2].Count ? ch[2][i].ToLong() / 10.0 : 0;
                sig += rx; nos += no; snr += sn;
                w.Extra.Add(new[] { "Chain " + ch[0][i].Oid.Last, rx.ToString("0.0") + " dBm   ·   ruído " + no.ToString("0.0") + "   ·   SNR " + sn.ToString("0.0") + " dB" });
            }
            int n = ch[0].Count;
            // Signal and noise are the average of the chains.
            w.Signal = (long)Math.Round(sig / n);
            // Example: two chains at -50.0 and -52.0 dBm give Signal -51.
            w.Noise = (long)Math.Round(nos / n);
            // The reported SNR is averaged as well, instead of computing signal minus noise.
            w.SnrOverride = Math.Round(snr / n, 1);
            foreach (VarBind vb in c.Get(Mib.MimosaLinkName, Mib.MimosaPeerMac, Mib.MimosaLinkStatus,
                Mib.MimosaLinkUptime, Mib.MimosaTargetSignal, Mib.MimosaTotalTxPhy, Mib.MimosaTotalRxPhy))
            {
                if (vb.IsException) continue;
                string o = vb.Oid.ToString();
                // The GET results are matched by OID, so missing answers leave their fields unset.
                if (o == Mib.MimosaLinkName.ToString()) w.Ssid = vb.ToText();
                else if (o == Mib.MimosaPeerMac.ToString()) w.ApMac = vb.ToText();
                else if (o == Mib.MimosaLinkStatus.ToString()) w.StationCount = vb.ToLong() == 1 ? 1 : 0;
                else if (o == Mib.MimosaLinkUptime.ToString()) w.Extra.Add(new[] { "Link ativo há", Fmt.Uptime(vb.ToULong()) });
                else if (o == Mib.MimosaTargetSignal.ToString()) w.Extra.Add(new[] { "Sinal alvo", (vb.ToLong() / 10.0).ToString("0.0") + " dBm" });
                // PHY rates come in Mbps.
                else if (o == Mib.MimosaTotalTxPhy.ToString()) w.TxRate = vb.ToLong() * 1000000L;
                else if (o == Mib.MimosaTotalRxPhy.ToString()) w.RxRate = vb.ToLong() * 1000000L;
            }
            var co = c.WalkColumns(Mib.MimosaChannelFreq, Mib.MimosaChannelWidth, Mib.MimosaChannelTxPower);
            // Only the first row of each channel column is used.
            if (co[0].Count > 0) w.Frequency = co[0][0].ToLong();
            if (co[1].Count > 0) w.ChannelWidth = co[1][0].ToLong();
            if (co[2].Count > 0) w.TxPower = co[2][0].ToLong();
            var mcs = c.WalkColumns(Mib.MimosaStreamTxMcs, Mib.MimosaStreamRxMcs, Mib.MimosaStreamEvm);
            // Each stream gets a line of text. The Rx MCS and EVM are paired by position with the
            // Tx row, and "-" is shown when there is no Rx row.
            for (int i = 0; i < mcs[0].Count; i++)
                w.Extra.Add(new[] { "Stream " + mcs[0][i].Oid.Last, "MCS Tx " + mcs[0][i].ToLong() + " / Rx " + (i < mcs[1].Count ? mcs[1][i].ToLong().ToString() : "-")
                    + (i < mcs[2].Count ? "   ·   EVM " + (mcs[2][i].ToLong() / 10.0).ToString("0.0") + " dB" : "") });
            return w;
        }

        /// <summary>
        /// The CPU, memory and temperature columns are joined by entity index into [cpu, mem, temp]
        /// arrays. Values that were not reported stay 0.
        /// </summary>
        public static List<HealthInfo> LoadHuaweiHealth(SnmpClient c, Dictionary<int, string> entNames)
        {
            List<HealthInfo> list = new List<HealthInfo>();
            var rows = c.WalkColumns(Mib.HwEntityCpuUsage, Mib.HwEntityMemUsage, Mib.HwEntityTemperature);
            SortedDictionary<int, long[]> map = new SortedDictionary<int, long[]>();
            for (int k = 0; k < 3; k++)
                foreach (VarBind v in rows[k])
                {
                    int idx = (int)v.Oid.Last;
                    long[] cur; if (!map.TryGetValue(idx, out cur)) map[idx] = cur = new long[3];
                    cur[k] = v.ToLong();
                }
            foreach (var kv in map)
            {
                long cpu = kv.Value[0], mem = kv.Value[1], temp = kv.Value[2];
                // Entities with no positive CPU or memory are dropped, even when they have a
                // temperature.
                if (cpu <= 0 && mem <= 0) continue;
                // The entity name is looked up by index. A missing or empty name becomes "Entidade
                // N".
                string name; if (!entNames.TryGetValue(kv.Key, out name) || name.Length == 0) name = "Entidade " + kv.Key;
                list.Add(new HealthInfo { Name = name, Cpu = cpu, Memory = mem, Temperature = temp });
            }
            return list;
        }

        public static List<OpticalInfo> LoadOptics(SnmpClient c, DeviceInfo dev)
        {
            // MikroTik, Datacom and Huawei each have their own loader. Every other vendor gets an
            // empty list.
            if (dev.Vendor == Vendor.MikroTik) return LoadMikroTikOptics(c);
            if (dev.Vendor == Vendor.Datacom) return LoadDatacomOptics(c, dev);
            if (dev.Vendor == Vendor.Huawei) return LoadHuaweiOptics(c, dev.EntityNames);
            return new List<OpticalInfo>();
        }

        public static List<OpticalInfo> LoadMikroTikOptics(SnmpClient c)
        {
            var rows = c.WalkColumns(Mib.MtxrOpticalName, Mib.MtxrOpticalRxPower, Mib.MtxrOpticalTxPower,
                Mib.MtxrOpticalTemperature, Mib.MtxrOpticalBias, Mib.MtxrOpticalWavelength, Mib.MtxrOpticalVoltage,
                Mib.MtxrOpticalVendor, Mib.MtxrOpticalPartNumber);
            SortedDictionary<uint, OpticalInfo> map = new SortedDictionary<uint, OpticalInfo>();
            // PowerUnit MilliDbm makes OpticalPower read values as thousandths of dBm. Only rows
            // with a name are kept.
            foreach (VarBind v in rows[0]) map[v.Oid.Last] = new OpticalInfo { EntityIndex = (int)v.Oid.Last, Vendor = Vendor.MikroTik, PowerUnit = OpticalInfo.MilliDbm, Name = v.ToText() };
            // This applies setter a to every row of column i whose index already has a named
            // entry. Rows with no name are ignored.
            Action<int, Action<OpticalInfo, VarBind>> set = (i, a) => { foreach (VarBind v in rows[i]) { OpticalInfo o; if (map.TryGetValue(v.Oid.Last, out o)) a(o, v); } };
            set(1, (o, vb) => o.Rx = vb.ToLong());
            set(2, (o, vb) => o.Tx = vb.ToLong());
            set(3, (o, vb) => o.Temperature = vb.ToLong());
            set(4, (o, vb) => o.Bias = vb.ToLong());
            set(5, (o, vb) => o.WaveLength = vb.ToLong());
            set(6, (o, vb) => o.Voltage = vb.ToLong());
            set(7, (o, vb) => o.Module = vb.ToText());
            set(8, (o, vb) => o.Module = (o.Module + " " + vb.ToText()).Trim());
            return new List<OpticalInfo>(map.Values);
        }

        public static List<OpticalInfo> LoadHuaweiOptics(SnmpClient c, Dictionary<int, string> entNames)
        {
            var rows = c.WalkColumns(Mib.HwOpticalRxPower, Mib.HwOpticalTxPower, Mib.HwOpticalTemperature, Mib.HwOpticalBiasCurrent, Mib.HwOpticalWaveLength);
            SortedDictionary<int, OpticalInfo> map = new SortedDictionary<int, OpticalInfo>();
            // Entries are created on demand from any column and named from the entity map, with
            // "Entidade N" as the fallback. PowerUnit and Vendor keep their defaults here.
            Func<VarBind, OpticalInfo> get = vb =>
            {
                int idx = (int)vb.Oid.Last;
                OpticalInfo o; if (!map.TryGetValue(idx, out o)) { o = new OpticalInfo { EntityIndex = idx }; string n; o.Name = entNames.TryGetValue(idx, out n) && n.Length > 0 ? n : "Entidade " + idx; map[idx] = o; }
                return o;
            };
            foreach (VarBind v in rows[0]) get(v).Rx = v.ToLong();
            foreach (VarBind v in rows[1]) get(v).Tx = v.ToLong();
            foreach (VarBind v in rows[2]) get(v).Temperature = v.ToLong();
            foreach (VarBind v in rows[3]) get(v).Bias = v.ToLong();
            foreach (VarBind v in rows[4]) get(v).WaveLength = v.ToLong();
            return new List<OpticalInfo>(map.Values);
        }

        public static bool IsOpticalSentinel(long v)
        {
            // These raw values are treated as "no reading": -1, the 32-bit minimum and maximum,
            // and 65535.
            return v == -1 || v == int.MaxValue || v == int.MinValue || v == 65535;
        }

        /// Unit MilliDbm (3): thousandths of dBm. Unit 2 (or negative values on unit 0): hundredths
        /// of dBm. Otherwise the value is in µW and is converted with a logarithm.
        public static string OpticalPower(long raw, int unit)
        {
            // For MilliDbm, zero counts as no reading. Example: -3500 gives "-3.50 dBm".
            if (unit == OpticalInfo.MilliDbm) return raw == 0 ? "-" : (raw / 1000.0).ToString("0.00") + " dBm";
            // The MilliDbm case is handled above and never reaches this sentinel check.
            if (IsOpticalSentinel(raw)) return "-";
            // Example: unit 2 with raw -350 gives "-3.50 dBm". A negative raw on unit 0 is also
            // read as hundredths.
            bool dbm = unit == 2 || (unit == 0 && raw < 0);
            if (dbm) return (raw / 100.0).ToString("0.00") + " dBm";
            // With microwatts, zero or below is shown as "sem sinal" instead of a logarithm.
            if (raw <= 0) return "sem sinal";
            // The microwatt value is converted through milliwatts. Example: 500 gives
            // 10·log10(0.5), shown as "-3.01 dBm", and 1000 gives "0.00 dBm".
            return (10.0 * Math.Log10(raw / 1000.0)).ToString("0.00") + " dBm";
        }
    }
}
