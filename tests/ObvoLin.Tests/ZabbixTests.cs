/*
 * Generates Zabbix 6.0 YAML templates from option sets and checks which items each vendor and each
 * option produces.
 */
using ObvoLin;
using Xunit;

namespace ObvoLin.Tests
{
    public class ZabbixTests
    {
        /// <summary>
        /// Turns every item group on, so that only the vendor decides what appears.
        /// </summary>
        static ZabbixOptions All(Vendor v)
        {
            return new ZabbixOptions { Vendor = v, System = true, IfTraffic = true, IfStatus = true, IfErrors = true, IfUtil = true,
                Health = true, Optics = true, Bgp = true, Wireless = true, Pon = true };
        }

        /// <summary>
        /// Each row names an item key the vendor must get and a prefix from another vendor that
        /// must stay out.
        /// </summary>
        [Theory]
        [InlineData(Vendor.Huawei, "hw.entity.discovery", "mtxr.")]
        [InlineData(Vendor.MikroTik, "mtxr.optic.rx[", "hw.cpu[")]
        [InlineData(Vendor.Ubiquiti, "ubnt.airmax.quality[", "mimosa.")]
        [InlineData(Vendor.Mimosa, "mimosa.chain.rx[", "ubnt.")]
        [InlineData(Vendor.Datacom, "dmos.pon.online[", "hr.cpu.discovery")]
        [InlineData(Vendor.UFiber, "ufiber.onu.discovery", "dmos.")]
        [InlineData(Vendor.Generic, "hr.storage.discovery", "ufiber.")]
        public void EachVendorGetsItsOwnItems(Vendor v, string present, string absent)
        {
            string y = ZabbixTemplate.Build(All(v));
            Assert.StartsWith("zabbix_export:\n  version: '6.0'\n", y);
            Assert.Contains(present, y);
            Assert.DoesNotContain(absent, y);
            // BGP peer discovery is present for every vendor.
            Assert.Contains("bgp.peer.discovery", y);
        }

        [Fact]
        public void OptionsShapeTheTemplate()
        {
            // Groups left unset, such as System and IfStatus, leave their items out. UseHC false
            // selects the 32-bit ifInOctets counter over ifHCInOctets.
            var o = new ZabbixOptions { Vendor = Vendor.Generic, IfTraffic = true, UseHC = false, IfOnlyWithDescription = true, UcdMemory = true, Health = true };
            o.Custom.Add(new CustomOid { Oid = "1.3.6.1.2.1.2.2.1.10.3", Name = "ifInOctets.3", Type = AsnType.Counter32 });
            string y = ZabbixTemplate.Build(o);
            Assert.Contains("net.if.in[ifInOctets.{#SNMPINDEX}]", y);
            Assert.DoesNotContain("ifHCInOctets", y);
            Assert.Contains("ucd.mem.util", y);
            // IfOnlyWithDescription adds a discovery filter on the interface alias macro.
            Assert.Contains("macro: '{#IFALIAS}'", y);
            // A custom OID becomes an item keyed by its numeric OID.
            Assert.Contains("nt.oid[1.3.6.1.2.1.2.2.1.10.3]", y);
            Assert.DoesNotContain("system.uptime", y);
            Assert.DoesNotContain("net.if.status[", y);

            // airOS 8 drops the CCQ and airMAX items; Huawei optics in µW are converted to dBm.
            var a = All(Vendor.Ubiquiti);
            a.AirOs8 = true;
            Assert.DoesNotContain("ubnt.airmax.quality[", ZabbixTemplate.Build(a));
            var h = All(Vendor.Huawei);
            h.OpticMicroWatt = true;
            // Dividing microwatts by 1000 gives milliwatts, the input to the dBm logarithm.
            Assert.Contains("Math.log(value / 1000)", ZabbixTemplate.Build(h));
            // Slashes in a name become underscores, and spaces are kept.
            Assert.Equal("Rede_Core 2", ZabbixTemplate.TechnicalName("Rede/Core 2"));
        }
    }
}
