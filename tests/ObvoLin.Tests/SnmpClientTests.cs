/*
 * Checks the SNMP client against the local agents and a hand-driven UDP socket: GET and walks on
 * both protocol versions, error-status replies, timeouts, and decoding of each value type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObvoLin;
using Xunit;

namespace ObvoLin.Tests
{
    public class SnmpClientTests
    {
        /// <summary>
        /// These are SNMP wire version numbers: 1 is v2c and 0 is v1.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(0)]
        public void GetAndWalkAnswerOnBothVersions(int version)
        {
            using (SnmpClient c = Stub.Client("huawei", version))
            {
                // A missing object between two present ones: v2c answers an exception, v1 noSuchName.
                List<VarBind> got = c.Get(Mib.SysName, Oid.Parse("1.3.6.1.2.1.1.99.0"), Oid.Parse(Mib.HwEntityCpuUsage + ".16842753"));
                Assert.Equal(3, got.Count);
                Assert.Equal("BORDA-NE40-01", got[0].ToText());
                // On both versions the missing object comes back as an exception varbind in its
                // own slot, so the other two values still arrive.
                Assert.True(got[1].IsException);
                // Arcs above 127 (2011, 16842753) survive the encoding both ways.
                Assert.Equal("1.3.6.1.4.1.2011.5.25.31.1.1.1.1.5.16842753", got[2].Oid.ToString());
                Assert.Equal(18, got[2].ToLong());

                List<VarBind> rows = c.Walk(Mib.IfDescr);
                Assert.Equal(new uint[] { 1, 2, 3, 4, 5, 6, 7, 8 }, rows.Select(r => r.Oid.Last));
                // Each requested column gets its own list, in request order. BGP rows are indexed
                // by peer address, which Suffix returns as the arcs after the column prefix.
                var cols = c.WalkColumns(Mib.IfName, Mib.IfOperStatus, Mib.BgpPeerState);
                Assert.Equal(8, cols[0].Count);
                Assert.All(cols[1], r => Assert.True(r.Oid.StartsWith(Mib.IfOperStatus)));
                Assert.Equal(new[] { "172.16.99.2", "200.160.10.1" }, cols[2].Select(r => r.Oid.Suffix(Mib.BgpPeerState)));
            }
        }

        [Fact]
        public void ErrorStatusIsThrownFromTheMatchingReply()
        {
            // No stand-in answers an error status, so a socket here answers each GET twice: first
            // with another request id (to be ignored), then with genErr on the second varbind.
            using (var agent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var c = new SnmpClient(Stub.Host, ((IPEndPoint)agent.Client.LocalEndPoint).Port, "x", 1))
            {
                var t = new Thread(() =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] req = agent.Receive(ref from);
                    // The offsets hold only while every BER length fits one byte. The community
                    // length at byte 6 puts the PDU tag at 7 plus that length. The request-id
                    // length sits at pdu + 3, so its last byte is pdu + 3 + length. The
                    // error-status content lies two bytes past the request id, and the error-index
                    // content three bytes after that.
                    int pdu = 7 + req[6], status = pdu + 4 + req[pdu + 3] + 2;
                    // 0xA2 is the GetResponse PDU tag.
                    req[pdu] = 0xA2;
                    // Bumping the last request-id byte gives a reply the client has to skip;
                    // decrementing it afterwards restores the matching id.
                    req[pdu + 3 + req[pdu + 3]]++;
                    agent.Send(req, req.Length, from);
                    req[pdu + 3 + req[pdu + 3]]--;
                    // Error status 5 is genErr, and error index 2 points at the second varbind,
                    // SysDescr.
                    req[status] = 5;
                    req[status + 3] = 2;
                    agent.Send(req, req.Length, from);
                });
                t.Start();
                var e = Assert.Throws<SnmpErrorException>(() => c.Get(Mib.SysName, Mib.SysDescr));
                Assert.Equal(5, e.Status);
                Assert.Equal(2, e.Index);
                Assert.Contains("genErr", e.Message);
                t.Join();
            }
        }

        [Fact]
        public void SilentAgentTimesOutWithReadableMessage()
        {
            using (var c = new SnmpClient(Stub.Host, Stub.SimPort, "nobody-answers-this", 1))
            {
                var e = Assert.Throws<TimeoutException>(() => c.Get(Mib.SysName));
                Assert.Contains("Sem resposta SNMP de 127.0.0.1:1161", e.Message);
            }
        }

        [Fact]
        public void ValuesDecodeAsTheCollectorReadsThem()
        {
            Oid o = Oid.Parse(".1.3.6.1");
            // Integers are two's complement: 0xFDF5 is 65013 − 65536 = −523, and a leading 0x00
            // keeps 0x00FF positive at 255.
            Assert.Equal(-523, new VarBind(o, AsnType.Integer, new byte[] { 0xFD, 0xF5 }).ToLong());
            Assert.Equal(255, new VarBind(o, AsnType.Integer, new byte[] { 0x00, 0xFF }).ToLong());
            ulong big = 0x8000000000000001UL;
            // Unsigned counters carry a leading zero byte when their top bit is set, and the value
            // still fits 64 and 32 bits.
            Assert.Equal(big, new VarBind(o, AsnType.Counter64, new byte[] { 0x00, 0x80, 0, 0, 0, 0, 0, 0, 0x01 }).ToULong());
            Assert.Equal(4294967295UL, new VarBind(o, AsnType.Counter32, new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0xFF }).ToULong());
            Assert.Equal("255.255.255.252", new VarBind(o, AsnType.IpAddress, new byte[] { 255, 255, 255, 252 }).ToDisplay());
            // 0x2B is 1 × 40 + 3, giving 1.3, and 0x8F 0x5B is 15 × 128 + 91 = 2011.
            Assert.Equal("1.3.6.1.4.1.2011.2", new VarBind(o, AsnType.ObjectIdentifier, new byte[] { 0x2B, 6, 1, 4, 1, 0x8F, 0x5B, 2 }).ToDisplay());
            // Octets that are not text render as colon-separated hex, while valid UTF-8 renders as
            // text.
            Assert.Equal("00:1B:21:AA:BB:01", new VarBind(o, AsnType.OctetString, new byte[] { 0, 0x1B, 0x21, 0xAA, 0xBB, 1 }).ToText());
            Assert.Equal("ação", new VarBind(o, AsnType.OctetString, System.Text.Encoding.UTF8.GetBytes("ação")).ToText());
            Assert.Equal("endOfMibView", new VarBind(o, AsnType.EndOfMibView, new byte[0]).ToDisplay());
            Assert.True(new VarBind(o, AsnType.NoSuchInstance, new byte[0]).IsException);
            Assert.Equal("1.3.6.1", o.ToString());
            Oid bad;
            Assert.False(Oid.TryParse("abc", out bad));
            Assert.False(Oid.TryParse("1..3", out bad));
            Assert.Throws<FormatException>(() => Oid.Parse("1"));
        }
    }
}
