/*
 * Holds what is gathered about one network device: identity strings, uptime, vendor, and lists of
 * interfaces, health, sensors, storage, PON ports, ONUs, addresses, optics and BGP peers. Model
 * and Version are worked out from SysDescr unless an override is set. LinkOpticsToInterfaces
 * copies interface descriptions onto optical entries, so it should run after both lists are
 * filled. The first counter sample and its time are kept alongside.
 */
using System;
using System.Collections.Generic;

namespace ObvoLin
{
    public sealed class DeviceInfo
    {
        public string SysDescr = "", SysObjectId = "", SysContact = "", SysName = "", SysLocation = "";
        public ulong UpTimeTicks;
        public Vendor Vendor;
        public string VendorName = "";
        public bool IsHuawei { get { return Vendor == Vendor.Huawei; } }

        public List<IfInfo> Interfaces = new List<IfInfo>();
        public List<HealthInfo> Health = new List<HealthInfo>();
        public List<SensorInfo> Sensors = new List<SensorInfo>();
        public List<StorageInfo> Storage = new List<StorageInfo>();
        public List<PonPort> Pon = new List<PonPort>();
        public List<OnuInfo> Onus = new List<OnuInfo>();
        public List<string[]> IpAddresses = new List<string[]>();
        public List<OpticalInfo> Optics = new List<OpticalInfo>();
        public Dictionary<int, string> EntityNames = new Dictionary<int, string>();
        public List<string[]> BgpPeers = new List<string[]>();

        public string ModelOverride = "", VersionOverride = "";
        public string Model
        {
            get
            {
                if (ModelOverride.Length > 0) return ModelOverride;
                string[] lines = SysDescr.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = lines.Length - 1; i >= 0; i--)
                {
                    string t = lines[i].Trim();
                    if (t.Length > 0 && t.Length <= 40 && t.IndexOf("Copyright", StringComparison.OrdinalIgnoreCase) < 0)
                        return t;
                }
                // With no such line, the whole description is shortened to 40 characters plus
                // "...".
                return SysDescr.Length <= 40 ? SysDescr : SysDescr.Substring(0, 40) + "...";
            }
        }
        public string Version
        {
            get
            {
                if (VersionOverride.Length > 0) return VersionOverride;
                int i = SysDescr.IndexOf("Version ", StringComparison.OrdinalIgnoreCase);
                if (i < 0) return "";
                // Skips the 8 characters of "Version " and keeps the rest up to the first line
                // break, so "Version 5.1 (A)\r\nB" gives "5.1 (A)".
                string v = SysDescr.Substring(i + 8);
                int n = v.IndexOfAny(new[] { '\r', '\n' });
                return (n > 0 ? v.Substring(0, n) : v).Trim();
            }
        }

        // ifName ("GE0/0/0") and ifDescr ("GE0/0/0 Interface at front") differ -> match by name
        public void LinkOpticsToInterfaces()
        {
            var byName = new Dictionary<string, IfInfo>(StringComparer.OrdinalIgnoreCase);
            // With duplicate names, compared case-insensitively, the later interface wins.
            foreach (IfInfo i in Interfaces) byName[i.Name] = i;
            foreach (OpticalInfo o in Optics)
            {
                IfInfo i;
                // Optics with no matching interface keep their current description.
                if (byName.TryGetValue(o.Name, out i)) o.Description = i.Description;
            }
        }

        public bool UseHC;
        public WirelessInfo Wireless;
        public bool HasUcdMemory;
        public List<CounterSample> FirstSample;
        public DateTime FirstSampleTime;
    }
}
