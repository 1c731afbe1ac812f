/*
 * Checks what Collector makes of each vendor's SNMP data. Each vendor test loads a DeviceInfo
 * through Stub.Load and compares its identity, health, sensors, optics, wireless, PON and address
 * fields with fixed expected values. The last two tests check traffic rates. One polls a Stub
 * client twice over a few seconds, and the other feeds Collector.ApplySample hand-made counter
 * samples at chosen times to pin down wraps, resets, stale counters and out-of-range jumps. Only
 * Collector's public results are asserted, so these tests hold the rules that any change to its
 * parsing or rate arithmetic must keep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObvoLin;
using Xunit;

namespace ObvoLin.Tests
{
    /// <summary>Each vendor profile through Collector.LoadDevice against its stand-in.</summary>
    public class CollectorTests
    {
        static string[] Ip(DeviceInfo d, string addr) { return d.IpAddresses.First(r => r[0].StartsWith(addr + "/")); }

        [Fact]
        public void GenericLinuxHost()
        {
            DeviceInfo d = Stub.Load("public");
            Assert.Equal(Vendor.Generic, d.Vendor);
            Assert.Equal("Net-SNMP (Linux)", d.VendorName);
            Assert.Contains(d.Interfaces, i => i.Name == "lo");
            Assert.True(d.HasUcdMemory);
            // Storage has to hold both a RAM entry with a size and the root filesystem, so both
            // kinds of row must survive parsing.
            Assert.Contains(d.Storage, s => s.IsRam && s.SizeBytes > 0);
            Assert.Contains(d.Storage, s => !s.IsRam && s.Name == "/");
            Assert.Equal(new[] { "127.0.0.1/8", "255.0.0.0", "lo", "" }, Ip(d, "127.0.0.1"));
        }

        [Fact]
        public void Huawei()
        {
            DeviceInfo d = Stub.Load("huawei");
            Assert.Equal(Vendor.Huawei, d.Vendor);
            Assert.Equal("HUAWEI NE40E-X8A", d.Model);
            Assert.Equal("8.180 (NE40E V800R011C00SPC200)", d.Version);
            Assert.True(d.UseHC);
            // Boards with CPU or memory only; the fan board reports temperature alone.
            Assert.Equal(new[] { "MPU Board 9", "LPU Board 1", "LPU Board 3" }, d.Health.Select(h => h.Name));
            // Temperature is taken as the maximum over the health rows, so any board may carry the
            // 52.
            Assert.Equal(52, d.Health.Max(h => h.Temperature));
            OpticalInfo o = d.Optics.First(x => x.Name == "GigabitEthernet0/3/1");
            Assert.Equal("CLIENTE-EMPRESA-X", o.Description);
            Assert.Equal("-11.87 dBm", Collector.OpticalPower(o.Rx, 0));
            // A port without a reading stays in the list and is flagged through HasReading rather
            // than dropped.
            Assert.False(d.Optics.First(x => x.Name == "GigabitEthernet0/3/2").HasReading);
            // BGP peers are rows of address, state and remote AS number; there are two peers, and
            // one of them is established.
            Assert.Equal(new[] { "200.160.10.1", "established", "65001" }, d.BgpPeers.First(p => p[1] == "established"));
            Assert.Equal(2, d.BgpPeers.Count);
            Assert.Equal(new[] { "200.160.10.2/30", "255.255.255.252", "GigabitEthernet0/3/0", "TRANSITO-OPERADORA-A" }, Ip(d, "200.160.10.2"));
            IfInfo trunk = d.Interfaces.First(i => i.Name == "Eth-Trunk1");
            Assert.Equal(20e9, trunk.SpeedBps);
            Assert.Equal("70:7B:E8:1A:2B:01", trunk.Mac);
        }

        [Fact]
        public void MikroTik()
        {
            DeviceInfo d = Stub.Load("mikrotik");
            Assert.Equal(Vendor.MikroTik, d.Vendor);
            Assert.Equal("CCR2004-16G-2S+", d.Model);
            Assert.Equal("7.14.3 (stable)", d.Version);
            Assert.Equal("24.5 V", d.Sensors.First(s => s.Kind == "voltage").Text);
            // The two PSU sensors are in device order: the first is healthy and the second has
            // failed.
            Assert.Equal(new[] { false, true }, d.Sensors.Where(s => s.Kind == "psu").Select(s => s.IsFailure));
            HealthInfo h = d.Health.Single();
            Assert.Equal(18, h.Cpu);
            Assert.Equal(31, h.CpuMax);
            Assert.Equal(51, h.Temperature);
            OpticalInfo o = d.Optics.First(x => x.Name == "sfp-sfpplus1");
            Assert.Equal("-5.40 dBm", Collector.OpticalPower(o.Rx, o.PowerUnit));
            Assert.Equal("1310", o.WaveLengthText);
            Assert.Equal("FS SFP-10GLR-31", o.Module);
            Assert.False(d.Optics.First(x => x.Name == "sfp-sfpplus2").HasReading);
        }

        [Fact]
        public void UbiquitiAirOs6()
        {
            // A Linux sysObjectID: the wireless table is what tells the vendor.
            DeviceInfo d = Stub.Load("airos6");
            Assert.Equal(Vendor.Ubiquiti, d.Vendor);
            Assert.Equal("NanoStation loco M5", d.Model);
            Assert.Equal("6.3.6 (XW)", d.Version);
            // Used storage is the total minus three other figures, times 1024: (62092 − 21540 −
            // 5872 − 13660) × 1024 = 21020 × 1024 = 21,524,480 bytes.
            Assert.Equal((62092 - 21540 - 5872 - 13660) * 1024.0, d.Storage.Single().UsedBytes);
            Assert.Equal(new[] { 0.23, 0.18, 0.11 }, d.Sensors.Where(s => s.Kind == "load").Select(s => s.Value));
            WirelessInfo w = d.Wireless;
            Assert.False(w.AirOs8);
            Assert.Equal(87, w.Ccq);
            Assert.Equal(84, w.AirMaxQuality);
            Assert.Equal(34, w.Snr);
            Assert.Equal("Access Point", w.Mode);
            Assert.Equal(new[] { "CPE-JOAO-SILVA", "CPE-MERCADO-BOM" }, w.Stations.Select(s => s.Name));
            WirelessStation s2 = w.Stations[1];
            Assert.Equal("24:5A:4C:AA:00:02", s2.Mac);
            Assert.Equal("10.20.0.12", s2.LastIp);
            Assert.Equal(61, s2.Ccq);
            // -1 marks a value the device does not report; on airOS 6 the station has CCQ but no
            // CINR, the reverse of airOS 8 below.
            Assert.Equal(-1, s2.Cinr);
        }

        [Fact]
        public void UbiquitiAirOs8()
        {
            DeviceInfo d = Stub.Load("airos8");
            Assert.Equal(Vendor.Ubiquiti, d.Vendor);
            Assert.Equal("8.7.11 (WA)", d.Version);
            WirelessInfo w = d.Wireless;
            Assert.True(w.AirOs8);
            // airOS 8 has no CCQ nor airMAX quality: those are blanked.
            Assert.Equal(-1, w.Ccq);
            Assert.Equal(-1, w.AirMaxQuality);
            WirelessStation s = w.Stations[0];
            Assert.Equal(-1, s.Ccq);
            Assert.Equal(28, s.Cinr);
            Assert.Equal(280000, s.TxCapacity);
            Assert.Equal(120, s.RxAirtime);
        }

        [Fact]
        public void Mimosa()
        {
            DeviceInfo d = Stub.Load("mimosa");
            Assert.Equal(Vendor.Mimosa, d.Vendor);
            Assert.Equal("B5c (Mimosa)", d.Model);
            Assert.Equal("2.8.0.1", d.Version);
            Assert.False(d.UseHC);
            Assert.Equal(45, d.Health.Single().Temperature);
            WirelessInfo w = d.Wireless;
            Assert.Equal(-52, w.Signal);
            Assert.Equal(37.8, w.Snr);
            Assert.Equal(1, w.StationCount);
            Assert.Equal(5540, w.Frequency);
            Assert.Equal(1689000000L, w.TxRate);
            // Extra holds label and text pairs for readings that have no field of their own.
            Assert.Contains(w.Extra, e => e[0] == "Stream 4" && e[1] == "MCS Tx 8 / Rx 7   ·   EVM -26.2 dB");
        }

        [Fact]
        public void DatacomDmOs()
        {
            DeviceInfo d = Stub.Load("datacom");
            Assert.Equal(Vendor.Datacom, d.Vendor);
            Assert.Equal("DM4610 OLT 8GPON+8GX+4GT+2XS", d.Model);
            Assert.Equal("5.2.1 (DmOS)", d.Version);
            HealthInfo h = d.Health.Single();
            Assert.Equal(27, h.Cpu);
            Assert.Equal(42, h.Memory);
            Assert.Equal(80, h.Temperature);
            // 80.3 °C against an 80 °C limit.
            Assert.True(d.Sensors.Single(s => s.Name.StartsWith("Modulo PON")).IsFailure);
            Assert.Equal(2, d.Sensors.Count(s => s.Kind == "fan"));
            // Optics rows carry an entity index as well as a name; this one is index 9.
            OpticalInfo o = d.Optics.First(x => x.EntityIndex == 9);
            Assert.Equal("ten-gigabit-ethernet-1/1/1", o.Name);
            Assert.Equal("-4.12 dBm", Collector.OpticalPower(o.Rx, o.PowerUnit));
            Assert.Equal("6.50 mA", o.BiasText);
            Assert.Equal("3.30 V", o.VoltageText);
            Assert.Equal(1310, o.WaveLength);
            // Total of each PON row, in device order.
            Assert.Equal(new long[] { 64, 48, 12 }, d.Pon.Select(p => p.Total));
            Assert.Equal(3, d.Pon[0].Offline);
            // Fans alone give no health row, and the generic path keeps them.
            d = Stub.Load("datacom-fans");
            Assert.Empty(d.Health);
            Assert.Equal(new[] { "Ventilador 1", "Ventilador 2" }, d.Sensors.Select(s => s.Name));
        }

        [Fact]
        public void UFiber()
        {
            DeviceInfo d = Stub.Load("ufiber");
            Assert.Equal(Vendor.UFiber, d.Vendor);
            Assert.Equal("UF-OLT-4", d.Model);
            Assert.Equal("4.4.2 (EdgeOS)", d.Version);
            IfInfo sfp = d.Interfaces.First(i => i.Name == "sfp+1");
            // sfp+1 gets an index offset by Collector.PseudoIndexBase, and its first counter
            // sample carries the same index, so the rate code can match the sample to the port.
            Assert.Equal(Collector.PseudoIndexBase + 5, sfp.Index);
            Assert.Equal("SFP FS SFP-10GLR-31", sfp.Alias);
            Assert.Contains(d.FirstSample, s => s.Index == sfp.Index && s.HasIn);
            Assert.Equal(51.3, d.Sensors.First(s => s.Name == "Temperatura 2").Value);
            // The second PSU is absent and left out.
            Assert.False(d.Sensors.Single(s => s.Kind == "psu").IsFailure);
            Assert.Equal(new[] { "pon1", "pon2", "pon3", "pon4" }, d.Pon.Select(p => p.Name));
            // Total, online and offline counts of pon1, where 3 = 2 + 1.
            Assert.Equal(new long[] { 3, 2, 1 }, new[] { d.Pon[0].Total, d.Pon[0].Online, d.Pon[0].Offline });
            Assert.Equal("UBNT UF-GP-C+", d.Pon[0].Module);
            // pon3 stays listed while reported down.
            Assert.False(d.Pon[2].Up);
            Assert.Equal(5, d.Onus.Count);
            Assert.Equal(-28.74, d.Onus.Single(o => o.Name == "CLIENTE-PADARIA-SOL").SignalDbm);
        }

        [Fact]
        public void RatesComeOutOfTwoPolls()
        {
            using (SnmpClient c = Stub.Client("huawei"))
            {
                DeviceInfo d = Collector.LoadDevice(c);
                var ifs = d.Interfaces.ToDictionary(i => i.Index);
                // FirstSample, taken during loading, is the baseline; each later poll reads
                // counters for the same interface indexes, so rates build up as samples
                // accumulate.
                Collector.ApplySample(ifs, d.FirstSample, d.FirstSampleTime, d.UseHC);
                for (int i = 0; i < 2; i++)
                {
                    // The 1.5-second gaps give the counters time to move by a measurable amount
                    // between polls.
                    Thread.Sleep(1500);
                    Collector.ApplySample(ifs, Collector.PollCounters(c, d.UseHC, ifs.Keys), DateTime.UtcNow, d.UseHC);
                }
                IfInfo trunk = ifs[3];
                Assert.True(trunk.HasRate);
                // The stand-in moves 62.5 MB/s in and 25 MB/s out.
                Assert.InRange(trunk.InBps, 470e6, 530e6);
                Assert.InRange(trunk.OutBps, 185e6, 215e6);
                // Two polls after the baseline leave exactly one history point.
                Assert.Single(trunk.HistIn);
            }
        }

        /// <summary>
        /// Builds a complete sample for interface 1 with both counters present; Oper defaults to 1.
        /// </summary>
        static CounterSample S(ulong i, ulong o, int oper = 1) { return new CounterSample { Index = 1, Oper = oper, In = i, Out = o, HasIn = true, HasOut = true }; }

        [Fact]
        public void ApplySampleRules()
        {
            DateTime t = new DateTime(2026, 1, 1);
            var f = new IfInfo { Index = 1, SpeedBps = 1e9 };
            var map = new Dictionary<int, IfInfo> { { 1, f } };
            // Each call applies one sample at the fixed start time plus sec seconds, with hc
            // choosing the 64-bit or 32-bit counter rules.
            Action<CounterSample, int, bool> apply = (s, sec, hc) => Collector.ApplySample(map, new List<CounterSample> { s }, t.AddSeconds(sec), hc);

            // 32-bit wrap: 4294967000 -> 200 is 496 octets.
            apply(S(4294960000, 0), 0, false); apply(S(4294967000, 0), 10, false); apply(S(200, 0), 20, false);
            // The wrap is 4294967296 − 4294967000 + 200 = 496 octets in 10 s, so 496 × 8 / 10 =
            // 396.8 bps.
            Assert.Equal(496 * 8 / 10.0, f.InBps, 3);
            // A partial row is skipped and keeps the baseline.
            Collector.ApplySample(map, new List<CounterSample> { new CounterSample { Index = 1, In = 999999, HasIn = true, Oper = 1 } }, t.AddSeconds(25), false);
            // The row lacks HasOut, so it is skipped and ChangeIn keeps the 200 from the last full
            // sample.
            Assert.Equal(200UL, f.ChangeIn);
            // No change for 60 s drops the rate to zero; a link down at once.
            apply(S(200, 0), 79, false);
            // The counter last changed at 20 s; at 79 s it has been still for 59 s, so the rate
            // stays.
            Assert.NotEqual(0, f.InBps);
            apply(S(200, 0), 80, false);
            // At 80 s the 60 seconds are reached and the rate drops to zero.
            Assert.Equal(0, f.InBps);

            f = map[1] = new IfInfo { Index = 1, SpeedBps = 1e9 };
            apply(S(1000000, 0), 0, true); apply(S(2000000, 0), 10, true); apply(S(3250000, 0), 20, true);
            // The last step is 1,250,000 octets in 10 s, and 1,250,000 × 8 / 10 = 1,000,000 bps.
            Assert.Equal(1e6, f.InBps);
            // A 64-bit small step back is ignored; a reset re-bases without a rate.
            apply(S(3000000, 0), 30, true);
            // 3,000,000 is a small step below 3,250,000, so it is ignored and the baseline stays.
            Assert.Equal(3250000UL, f.ChangeIn);
            apply(S(5000000000000UL, 0), 40, true); apply(S(10, 0), 50, true);
            Assert.Equal(10UL, f.ChangeIn);
            // 5e12 octets in 10 s is far above twice the 1 Gbps speed, so it only moves the
            // baseline; the fall to 10 then re-bases the counter and leaves ChangeObserved false.
            Assert.False(f.ChangeObserved);
            // More than twice the speed is discarded, the baseline still moves.
            apply(S(20, 0), 60, true); apply(S(20 + 3000000000UL, 0), 61, true);
            // 3,000,000,000 octets in 1 s is 24 Gbps, more than twice 1 Gbps, so the rate keeps
            // its earlier 1e6 while ChangeIn takes the new value.
            Assert.Equal(1e6, f.InBps);
            Assert.Equal(20 + 3000000000UL, f.ChangeIn);
        }
    }
}
