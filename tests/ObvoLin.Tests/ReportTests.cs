/*
 * Exercises report building against the local SNMP agents: bounded walks, essential versus
 * complete OID reports, cancellation through the progress callback, and HTML rendering with device
 * data and an optional image.
 */
using System;
using System.Linq;
using ObvoLin;
using Xunit;

namespace ObvoLin.Tests
{
    public class ReportTests
    {
        [Fact]
        public void WalkStopsAtTheLimit()
        {
            using (SnmpClient c = Stub.Client("huawei"))
            {
                bool truncated;
                // The huawei agent holds 8 ifDescr rows. A limit of 100 returns all of them
                // without truncation, while a limit of 5 stops early and sets the flag.
                Assert.Equal(8, ReportBuilder.Walk(c, Mib.IfDescr, 100, out truncated).Count);
                Assert.False(truncated);
                Assert.Equal(5, ReportBuilder.Walk(c, Mib.IfDescr, 5, out truncated).Count);
                Assert.True(truncated);
            }
        }

        [Fact]
        public void EssentialAndCompleteReports()
        {
            using (SnmpClient c = Stub.Client("huawei"))
            {
                // False asks for the essential branches only. A callback that always returns true
                // lets the build run to the end.
                OidReport ess = ReportBuilder.Build(c, false, n => true);
                Assert.False(ess.Cancelled);
                Assert.Contains(ess.All, v => v.Oid.ToString() == "1.3.6.1.2.1.1.5.0");
                Assert.Contains(ess.All, v => v.Oid.StartsWith(Mib.HwOpticalRxPower));

                OidReport all = ReportBuilder.Build(c, true, n => true);
                // ipForwarding is outside the essential branches.
                Assert.DoesNotContain(ess.All, v => v.Oid.ToString() == "1.3.6.1.2.1.4.1.0");
                Assert.Contains(all.All, v => v.Oid.ToString() == "1.3.6.1.2.1.4.1.0");
                Assert.All(all.All, v => Assert.Null(OidCatalog.ExcludedRoot(v.Oid)));
                Assert.Contains(all.All, v => v.Oid.StartsWith(Oid.Parse("1.3.6.1.2.1.4.20")));
                // Branches must not overlap, so every OID appears only once in the complete
                // report.
                Assert.Equal(all.All.Count, all.All.Select(v => v.Oid.ToString()).Distinct().Count());

                int calls = 0;
                // The callback returns false on its tenth call. The report is then marked
                // cancelled and holds 10 values, so the value gathered before the refusal is kept.
                OidReport part = ReportBuilder.Build(c, true, n => ++calls < 10);
                Assert.True(part.Cancelled);
                Assert.Equal(10, part.All.Count);
            }
        }

        [Fact]
        public void HtmlHoldsDeviceModulesAndHints()
        {
            DeviceInfo dev;
            OidReport r;
            using (SnmpClient c = Stub.Client("mikrotik"))
            {
                dev = Collector.LoadDevice(c);
                // Stopping once the count reaches 60 leaves the report cancelled, which the HTML
                // shows as a notice.
                r = ReportBuilder.Build(c, false, n => n < 60);
            }
            string html = ReportBuilder.ToHtml(r, dev, "127.0.0.1", new byte[] { 1, 2, 3 });
            Assert.StartsWith("<!DOCTYPE html>", html);
            Assert.Contains("CCR-CONCENTRADOR", html);
            Assert.Contains("CCR2004-16G-2S+", html);
            Assert.Contains("Cancelado pelo usuário", html);
            // The image bytes 1, 2, 3 are embedded inline as base64, which gives AQID.
            Assert.Contains("src=\"data:image/png;base64,AQID\"", html);
            Assert.Contains("<h2>Sistema (SNMPv2-MIB::system)", html);
            Assert.Contains("<h2>Interfaces (IF-MIB::interfaces)", html);
            Assert.Contains("Numérico (float) + pré-processamento &quot;Change per second&quot; + multiplicador 8 (unidade bps)  ·  tabela", html);
            Assert.DoesNotContain("<script", html);
            // Without an image no data URI is written, and the host text is HTML-escaped.
            Assert.DoesNotContain("data:image", ReportBuilder.ToHtml(new OidReport(), null, "x<y", null));
            Assert.Contains("x&lt;y", ReportBuilder.ToHtml(new OidReport(), null, "x<y", null));
        }
    }
}
