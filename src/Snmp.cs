/*
 * Implements a small SNMP v1/v2c client over UDP. Oid and VarBind hold identifiers and raw values,
 * Ber encodes requests and decodes replies, and SnmpClient sends one datagram per request and
 * waits for the reply with the matching id. Get, Walk and WalkColumns all go through Request,
 * which serializes calls with a lock, resends on timeout and ignores replies it cannot match.
 * Values stay as their tag plus content bytes until VarBind converts them for display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ObvoLin
{
    /// <summary>ASN.1/SNMP tag bytes of the value types (RFC 2578 / RFC 3416).</summary>
    public static class AsnType
    {
        /// <summary>
        /// Universal tags as they appear in a BER-encoded SNMP message.
        /// </summary>
        public const byte Integer = 0x02, OctetString = 0x04, Null = 0x05, ObjectIdentifier = 0x06, Sequence = 0x30;
        /// <summary>
        /// Application tags from the SNMP SMI.
        /// </summary>
        public const byte IpAddress = 0x40, Counter32 = 0x41, Unsigned32 = 0x42, TimeTicks = 0x43, Opaque = 0x44, Counter64 = 0x46;
        /// <summary>
        /// Context tags that a v2c agent sends in place of a value.
        /// </summary>
        public const byte NoSuchObject = 0x80, NoSuchInstance = 0x81, EndOfMibView = 0x82;
    }

    public static class SnmpType
    {
        /// <summary>Nome do tipo para a coluna "Tipo" do walk.</summary>
        public static string Name(byte type)
        {
            switch (type)
            {
                case AsnType.Integer: return "INTEGER";
                case AsnType.OctetString: return "OCTET STRING";
                case AsnType.Null: return "NULL";
                case AsnType.ObjectIdentifier: return "OID";
                case AsnType.IpAddress: return "IpAddress";
                case AsnType.Counter32: return "Counter32";
                // Tag 0x42 is shared by Gauge32 and Unsigned32, and the walk's type column shows
                // it under the Gauge32 name.
                case AsnType.Unsigned32: return "Gauge32";
                case AsnType.TimeTicks: return "TimeTicks";
                case AsnType.Opaque: return "Opaque";
                case AsnType.Counter64: return "Counter64";
                case AsnType.NoSuchObject: return "noSuchObject";
                case AsnType.NoSuchInstance: return "noSuchInstance";
                case AsnType.EndOfMibView: return "endOfMibView";
                // An unknown tag shows in hex, for example "0x47".
                default: return "0x" + type.ToString("X2");
            }
        }
    }

    /// <summary>An OBJECT IDENTIFIER as its list of arcs.</summary>
    public sealed class Oid : IComparable<Oid>
    {
        /// <summary>
        /// The array passed to the constructor is kept as it is, so it must not be changed
        /// afterwards.
        /// </summary>
        public readonly uint[] Parts;

        public Oid(uint[] parts) { Parts = parts; }

        public int Length { get { return Parts.Length; } }
        /// <summary>
        /// Needs at least one arc. TryParse and DecodeOid only produce OIDs with two or more arcs.
        /// </summary>
        public uint Last { get { return Parts[Parts.Length - 1]; } }

        public static Oid Parse(string s)
        {
            Oid o;
            if (!TryParse(s, out o)) throw new FormatException("OID inválido: " + s);
            return o;
        }

        /// <summary>Dotted text, with or without a leading dot; at least two arcs, the first 0, 1 or 2.</summary>
        public static bool TryParse(string s, out Oid oid)
        {
            // For example, ".1.3.6.1.2.1.1.5.0" parses to nine arcs, while "1..3" (empty arc), "1"
            // (a single arc) and "3.1" (first arc above 2) all fail.
            oid = null;
            if (s == null) return false;
            s = s.Trim();
            if (s.StartsWith(".")) s = s.Substring(1);
            string[] t = s.Split('.');
            if (t.Length < 2) return false;
            var p = new uint[t.Length];
            for (int i = 0; i < t.Length; i++)
                if (t[i].Length == 0 || t[i][0] == '+' || !uint.TryParse(t[i], out p[i])) return false;
            // Only the first arc is range-checked here. EncodeOid combines it with the second arc
            // as first * 40 + second.
            if (p[0] > 2) return false;
            oid = new Oid(p);
            return true;
        }

        /// <summary>
        /// An OID starts with itself, and 1.3.6.1.2.1 starts with 1.3.6.1.
        /// </summary>
        public bool StartsWith(Oid prefix)
        {
            if (prefix.Length > Length) return false;
            for (int i = 0; i < prefix.Length; i++)
                if (Parts[i] != prefix.Parts[i]) return false;
            return true;
        }

        /// <summary>The arcs after prefix, dotted: the row index of a table column.</summary>
        public string Suffix(Oid prefix)
        {
            var sb = new StringBuilder();
            for (int i = prefix.Length; i < Length; i++)
            {
                if (sb.Length > 0) sb.Append('.');
                sb.Append(Parts[i]);
            }
            return sb.ToString();
        }

        public int CompareTo(Oid other)
        {
            for (int i = 0; i < Length && i < other.Length; i++)
                if (Parts[i] != other.Parts[i]) return Parts[i] < other.Parts[i] ? -1 : 1;
            return Length.CompareTo(other.Length);
        }

        /// <summary>
        /// Dotted form without a leading dot.
        /// </summary>
        public override string ToString() { return string.Join(".", Parts); }
    }

    /// <summary>One OID with its value as the agent sent it: the BER tag and the raw content bytes.</summary>
    public sealed class VarBind
    {
        public Oid Oid;
        public byte Type;
        /// <summary>
        /// Content bytes only, without the tag and length bytes.
        /// </summary>
        public byte[] Data;

        public VarBind(Oid oid, byte type, byte[] data) { Oid = oid; Type = type; Data = data; }

        /// <summary>
        /// Get also creates a NoSuchObject VarBind itself for OIDs that a v1 agent reports as
        /// noSuchName.
        /// </summary>
        public bool IsException { get { return Type == AsnType.NoSuchObject || Type == AsnType.NoSuchInstance || Type == AsnType.EndOfMibView; } }

        public ulong ToULong()
        {
            // INTEGER is sign-extended first and then reinterpreted, so -1 gives
            // 18446744073709551615.
            if (Type == AsnType.Integer) return unchecked((ulong)ToLong());
            ulong v = 0;
            // Big-endian accumulation. A Counter32 with content 00 FF FF FF FF gives 4294967295,
            // because the leading zero that BER adds when the high bit is set shifts out
            // harmlessly.
            foreach (byte b in Data) v = (v << 8) | b;
            return v;
        }

        /// <summary>INTEGER is signed (two's complement); the unsigned types give their value.</summary>
        public long ToLong()
        {
            // The unsigned types reuse ToULong, and their bits are reinterpreted as a long.
            if (Type != AsnType.Integer) return unchecked((long)ToULong());
            if (Data.Length == 0) return 0;
            // The first byte carries the sign. For content FF 38: (sbyte)0xFF = -1, then (-1 << 8)
            // | 0x38 = -200.
            long v = (sbyte)Data[0];
            for (int i = 1; i < Data.Length; i++) v = (v << 8) | Data[i];
            return v;
        }

        /// <summary>An OCTET STRING as text; values that are not printable UTF-8 (a MAC) as hex.</summary>
        public string ToText()
        {
            // Other types use their normal display form.
            if (Type != AsnType.OctetString) return ToDisplay();
            int n = Data.Length;
            // Some agents end strings with NUL bytes.
            while (n > 0 && Data[n - 1] == 0) n--;
            string s;
            // The strict decoder throws on invalid UTF-8 instead of inserting replacement
            // characters. Hex then shows all bytes, trailing zeros included.
            try { s = new UTF8Encoding(false, true).GetString(Data, 0, n); }
            catch (ArgumentException) { return Hex(Data); }
            foreach (char ch in s)
                if (char.IsControl(ch) && ch != '\r' && ch != '\n' && ch != '\t') return Hex(Data);
            return s;
        }

        public string ToDisplay()
        {
            switch (Type)
            {
                case AsnType.Integer: return ToLong().ToString();
                case AsnType.OctetString: return ToText();
                case AsnType.Null: return "";
                // The content is decoded as an OID value, which throws FormatException when it
                // yields fewer than two arcs.
                case AsnType.ObjectIdentifier: return Ber.DecodeOid(Data, 0, Data.Length).ToString();
                case AsnType.IpAddress: return string.Join(".", Data);
                case AsnType.Counter32: case AsnType.Unsigned32: case AsnType.TimeTicks: case AsnType.Counter64:
                    return ToULong().ToString();
                // Exception tags show their names, and any other tag shows its raw bytes in hex.
                default: return IsException ? SnmpType.Name(Type) : Hex(Data);
            }
        }

        /// <summary>Bytes as "00:1A:2B:3C:4D:5E".</summary>
        public static string Hex(byte[] data)
        {
            // BitConverter produces "00-1A-2B", and the dashes become colons.
            return BitConverter.ToString(data).Replace('-', ':');
        }
    }

    /// <summary>The agent answered with a non-zero error-status.</summary>
    public sealed class SnmpErrorException : Exception
    {
        /// <summary>
        /// These names cover error-status 0 to 6. Any other status shows only its number.
        /// </summary>
        static readonly string[] Names = { "noError", "tooBig", "noSuchName", "badValue", "readOnly", "genErr", "noAccess" };
        public readonly int Status, Index;

        public SnmpErrorException(int status, int index)
            : base("O agente SNMP respondeu com erro " + (status >= 0 && status < Names.Length ? Names[status] : "") + " (" + status + ")" +
                   (index > 0 ? " no item " + index : "") + ".")
        {
            Status = status;
            Index = index;
        }
    }

    /// <summary>BER encoding and decoding of the few ASN.1 types SNMP uses.</summary>
    static class Ber
    {
        /// <summary>
        /// Definite length: short form below 128, otherwise 0x80 | byte count followed by the
        /// big-endian length. A 300-byte content gets the length bytes 82 01 2C.
        /// </summary>
        public static void Write(MemoryStream m, byte tag, byte[] content)
        {
            m.WriteByte(tag);
            int n = content.Length;
            if (n < 0x80) m.WriteByte((byte)n);
            else
            {
                var len = new List<byte>();
                for (; n > 0; n >>= 8) len.Insert(0, (byte)n);
                m.WriteByte((byte)(0x80 | len.Count));
                m.Write(len.ToArray(), 0, len.Count);
            }
            m.Write(content, 0, content.Length);
        }

        /// <summary>
        /// Produces the shortest two's-complement form. 0 gives 00, -1 gives FF, and 200 gives 00
        /// C8, because C8 alone would read back as negative. The shift on long is arithmetic, so
        /// negative values tend to -1.
        /// </summary>
        public static byte[] Integer(long v)
        {
            var b = new List<byte>();
            do { b.Insert(0, (byte)v); v >>= 8; }
            // Stops once the remaining bits are only sign extension of the byte already written.
            while (!((v == 0 && (b[0] & 0x80) == 0) || (v == -1 && (b[0] & 0x80) != 0)));
            return b.ToArray();
        }

        public static byte[] EncodeOid(Oid oid)
        {
            var m = new MemoryStream();
            uint[] p = oid.Parts;
            for (int i = 1; i < p.Length; i++)
            {
                ulong v = i == 1 ? p[0] * 40UL + p[1] : p[i];
                var arc = new List<byte>();
                arc.Add((byte)(v & 0x7F));
                for (v >>= 7; v > 0; v >>= 7) arc.Insert(0, (byte)(0x80 | (v & 0x7F)));
                m.Write(arc.ToArray(), 0, arc.Count);
            }
            return m.ToArray();
        }

        /// <summary>
        /// Reverses EncodeOid. A first subidentifier below 80 splits into value / 40 and value %
        /// 40, while 80 and above means first arc 2 with the rest as the second arc, so 88 decodes
        /// to 2.8.
        /// </summary>
        public static Oid DecodeOid(byte[] d, int pos, int len)
        {
            var p = new List<uint>();
            ulong v = 0;
            for (int i = pos; i < pos + len; i++)
            {
                v = (v << 7) | (uint)(d[i] & 0x7F);
                if ((d[i] & 0x80) != 0) continue;
                if (p.Count == 0)
                {
                    uint first = v < 80 ? (uint)(v / 40) : 2;
                    p.Add(first);
                    p.Add((uint)(v - first * 40UL));
                }
                else p.Add((uint)v);
                v = 0;
            }
            if (p.Count < 2) throw new FormatException("OID malformado na resposta SNMP.");
            return new Oid(p.ToArray());
        }

        /// <summary>Reads one TLV at pos; returns the tag and sets start/len to its content.</summary>
        public static byte Read(byte[] d, ref int pos, out int start, out int len)
        {
            if (pos + 2 > d.Length) throw new FormatException("Resposta SNMP truncada.");
            byte tag = d[pos++];
            int n = d[pos++];
            if ((n & 0x80) != 0)
            {
                int k = n & 0x7F;
                // Long-form lengths of up to four bytes are accepted. For example, 82 01 2C gives
                // 300.
                if (k > 4 || pos + k > d.Length) throw new FormatException("Resposta SNMP com tamanho inválido.");
                n = 0;
                for (int i = 0; i < k; i++) n = (n << 8) | d[pos++];
            }
            // A four-byte length with its top bit set overflows int into a negative value, which
            // is caught here along with lengths that run past the data.
            if (n < 0 || pos + n > d.Length) throw new FormatException("Resposta SNMP truncada.");
            start = pos;
            len = n;
            pos += n;
            return tag;
        }

        /// <summary>
        /// The content is copied into a VarBind so INTEGER sign handling stays in ToLong.
        /// </summary>
        public static long ReadInteger(byte[] d, ref int pos)
        {
            int s, n;
            Read(d, ref pos, out s, out n);
            byte[] c = new byte[n];
            Array.Copy(d, s, c, 0, n);
            return new VarBind(null, AsnType.Integer, c).ToLong();
        }
    }

    /// <summary>
    /// SNMP v1 (version 0) and v2c (version 1) client over UDP. One request is in flight at a time;
    /// replies are matched to their request id.
    /// </summary>
    public sealed class SnmpClient : IDisposable
    {
        /// <summary>
        /// Context-specific constructed tags of the PDU types.
        /// </summary>
        const byte GetPdu = 0xA0, GetNextPdu = 0xA1, ResponsePdu = 0xA2, GetBulkPdu = 0xA5;
        /// <summary>
        /// A request gives up after 3 tries of 2 s each, about 6 s in total. GETBULK asks for up to
        /// 40 varbinds per reply.
        /// </summary>
        const int TimeoutMs = 2000, Tries = 3, BulkVarBinds = 40;

        /// <summary>
        /// The wire value: 0 for v1, 1 for v2c, the same numbering as SavedDevice.Version.
        /// </summary>
        public readonly int Version;
        public readonly IPEndPoint Endpoint;
        readonly byte[] community;
        readonly Socket socket;
        readonly object sync = new object();
        /// <summary>
        /// Request increments this before each request and clears the sign bit of the result.
        /// </summary>
        int requestId = new Random().Next(1, 0x3FFFFFFF);

        /// <summary>
        /// A literal IP address is used as is. A host name resolves to the first IPv4 address when
        /// one exists, otherwise to the first address returned. A resolution failure becomes an
        /// IOException.
        /// </summary>
        public SnmpClient(string host, int port, string community, int version)
        {
            IPAddress addr;
            if (!IPAddress.TryParse(host, out addr))
            {
                try
                {
                    addr = null;
                    foreach (IPAddress a in Dns.GetHostAddresses(host))
                        if (addr == null || a.AddressFamily == AddressFamily.InterNetwork && addr.AddressFamily != AddressFamily.InterNetwork) addr = a;
                }
                catch (SocketException) { addr = null; }
                if (addr == null) throw new IOException("Não foi possível resolver o endereço \"" + host + "\".");
            }
            Endpoint = new IPEndPoint(addr, port);
            Version = version;
            this.community = Encoding.UTF8.GetBytes(community);
            socket = new Socket(addr.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            // Connecting the UDP socket sets the default destination for Send and limits Receive
            // to datagrams from that endpoint.
            socket.Connect(Endpoint);
        }

        public void Dispose() { socket.Close(); }

        /// <summary>One VarBind per requested OID, in request order.</summary>
        public List<VarBind> Get(params Oid[] oids)
        {
            // result keeps the caller's positions, while pending holds the indices still to be
            // asked. With v1 and OIDs A, B, C, a noSuchName at index 2 marks B missing, and the
            // next round asks only for A and C.
            var result = new VarBind[oids.Length];
            var pending = new List<int>();
            for (int i = 0; i < oids.Length; i++) pending.Add(i);
            while (pending.Count > 0)
            {
                var ask = new List<Oid>();
                foreach (int i in pending) ask.Add(oids[i]);
                int status, index;
                List<VarBind> got = Request(GetPdu, 0, 0, ask, out status, out index);
                // SNMPv1 has no per-varbind exceptions: the agent names the first missing OID with
                // noSuchName, which is marked missing and the rest asked again.
                if (status == 2 && Version == 0 && index >= 1 && index <= pending.Count)
                {
                    result[pending[index - 1]] = new VarBind(oids[pending[index - 1]], AsnType.NoSuchObject, new byte[0]);
                    pending.RemoveAt(index - 1);
                    continue;
                }
                if (status != 0) throw new SnmpErrorException(status, index);
                for (int k = 0; k < pending.Count && k < got.Count; k++) result[pending[k]] = got[k];
                break;
            }
            return new List<VarBind>(result);
        }

        /// <summary>Everything under root.</summary>
        public List<VarBind> Walk(Oid root)
        {
            var list = new List<VarBind>();
            // Returning each row's own OID visits every row under root.
            Walk(root, vb => { list.Add(vb); return vb.Oid; });
            return list;
        }

        /// <summary>
        /// Walks the subtree under root, handing each row to visit in order. visit returns the OID
        /// the walk goes on after (the row's own, or a later one to skip a branch), or null to stop.
        /// </summary>
        public void Walk(Oid root, Func<VarBind, Oid> visit)
        {
            // next starts at root itself, so the first request returns the first OID after root.
            Oid next = root;
            while (true)
            {
                int status, index;
                // On v1 each GETNEXT yields one row. On v2c, GETBULK with no non-repeaters and 40
                // repetitions can return up to 40 rows per round trip.
                List<VarBind> got = Version == 0
                    ? Request(GetNextPdu, 0, 0, new List<Oid> { next }, out status, out index)
                    : Request(GetBulkPdu, 0, BulkVarBinds, new List<Oid> { next }, out status, out index);
                if (status == 2 && Version == 0) return;               // v1: end of the MIB view
                if (status != 0) throw new SnmpErrorException(status, index);
                if (got.Count == 0) return;
                foreach (VarBind vb in got)
                {
                    // Leaving the subtree, the end of the MIB or an OID that does not increase ends the walk.
                    if (vb.Type == AsnType.EndOfMibView || !vb.Oid.StartsWith(root) || vb.Oid.CompareTo(next) <= 0) return;
                    Oid after = visit(vb);
                    if (after == null) return;
                    next = after;
                    // This compares object references. When visit returns an object other than the
                    // row's own Oid, as Build does to skip a branch, the rest of this batch is
                    // dropped and the next request starts after that OID.
                    if (after != vb.Oid) break;
                }
            }
        }

        /// <summary>
        /// Walks the table columns together (GETBULK on v2c, GETNEXT on v1); result[i] holds the rows of
        /// column i only.
        /// </summary>
        public List<VarBind>[] WalkColumns(params Oid[] columns)
        {
            // pos[i] holds the last OID accepted for column i. active lists the columns still
            // going, in the order they are requested.
            var result = new List<VarBind>[columns.Length];
            var pos = new Oid[columns.Length];
            var active = new List<int>();
            for (int i = 0; i < columns.Length; i++) { result[i] = new List<VarBind>(); pos[i] = columns[i]; active.Add(i); }
            while (active.Count > 0)
            {
                var ask = new List<Oid>();
                foreach (int i in active) ask.Add(pos[i]);
                // The 40-varbind budget is split across the active columns: 3 columns get 13
                // repetitions each, 39 varbinds in total, and more than 40 columns get 1 each.
                int reps = Math.Max(1, BulkVarBinds / active.Count), status, index;
                List<VarBind> got = Version == 0
                    ? Request(GetNextPdu, 0, 0, ask, out status, out index)
                    : Request(GetBulkPdu, 0, reps, ask, out status, out index);
                if (status == 2 && Version == 0 && index >= 1 && index <= active.Count)
                {
                    // Here the error index counts within active.
                    active.RemoveAt(index - 1);                        // v1: that column reached the end of the MIB
                    continue;
                }
                if (status != 0) throw new SnmpErrorException(status, index);
                var done = new HashSet<int>();
                // The reply repeats the active columns in request order, one group of varbinds per row.
                for (int k = 0; k < got.Count; k++)
                {
                    // For example, with columns A and B active, the reply runs A1, B1, A2, B2,
                    // ..., so position k belongs to active[k % 2].
                    int col = active[k % active.Count];
                    // Once a column has left its subtree, its later rows in this batch are
                    // ignored.
                    if (done.Contains(col)) continue;
                    VarBind vb = got[k];
                    if (vb.Type == AsnType.EndOfMibView || !vb.Oid.StartsWith(columns[col]) || vb.Oid.CompareTo(pos[col]) <= 0) { done.Add(col); continue; }
                    result[col].Add(vb);
                    pos[col] = vb.Oid;
                }
                // An empty reply ends every column at once.
                if (got.Count == 0) break;
                // Finished columns are removed only after the loop because the mapping above
                // depends on active keeping its order for the whole batch.
                active.RemoveAll(done.Contains);
            }
            return result;
        }

        List<VarBind> Request(byte pdu, int nonRepeaters, int maxRepetitions, List<Oid> oids, out int status, out int index)
        {
            lock (sync)
            {
                // The id stays non-negative, and the same id is reused for every retry, so a late
                // reply to an earlier attempt still counts.
                int id = Interlocked.Increment(ref requestId) & 0x7FFFFFFF;
                byte[] packet = Encode(pdu, id, nonRepeaters, maxRepetitions, oids);
                // 65536 bytes holds the largest possible UDP datagram.
                byte[] buf = new byte[65536];
                for (int attempt = 0; attempt < Tries; attempt++)
                {
                    socket.Send(packet);
                    // Each attempt gets its own deadline. Stray datagrams are read and discarded
                    // within it without using up an attempt.
                    DateTime deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
                    while (true)
                    {
                        int wait = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                        if (wait <= 0) break;
                        int n;
                        try
                        {
                            // Poll takes microseconds, hence the factor of 1000.
                            if (!socket.Poll(wait * 1000, SelectMode.SelectRead)) break;
                            n = socket.Receive(buf);
                        }
                        // An ICMP "port unreachable" shows up as a socket error: counted as no answer.
                        catch (SocketException) { Thread.Sleep(Math.Max(0, Math.Min(wait, 200))); continue; }
                        List<VarBind> got;
                        // Replies to older requests and packets that do not parse are ignored.
                        try { if (Decode(buf, n, id, out status, out index, out got)) return got; }
                        catch (FormatException) { }
                        catch (IndexOutOfRangeException) { }
                    }
                }
                throw new TimeoutException("Sem resposta SNMP de " + Endpoint + " após " + Tries + " tentativas de " + TimeoutMs / 1000 +
                    " s. Verifique o IP, a porta, a community, a versão SNMP e a ACL do equipamento.");
            }
        }

        /// <summary>
        /// The message is built from the inside out because Ber.Write needs each content's length
        /// first: varbinds (the OID plus a NULL placeholder value), then the list, then the PDU
        /// body, then the message. For GET and GETNEXT, the nonRepeaters and maxRepetitions slots
        /// are the error-status and error-index fields and are sent as 0.
        /// </summary>
        byte[] Encode(byte pdu, int id, int nonRepeaters, int maxRepetitions, List<Oid> oids)
        {
            var list = new MemoryStream();
            foreach (Oid o in oids)
            {
                var vb = new MemoryStream();
                Ber.Write(vb, AsnType.ObjectIdentifier, Ber.EncodeOid(o));
                Ber.Write(vb, AsnType.Null, new byte[0]);
                Ber.Write(list, AsnType.Sequence, vb.ToArray());
            }
            var body = new MemoryStream();
            Ber.Write(body, AsnType.Integer, Ber.Integer(id));
            Ber.Write(body, AsnType.Integer, Ber.Integer(nonRepeaters));
            Ber.Write(body, AsnType.Integer, Ber.Integer(maxRepetitions));
            Ber.Write(body, AsnType.Sequence, list.ToArray());
            var msg = new MemoryStream();
            Ber.Write(msg, AsnType.Integer, Ber.Integer(Version));
            Ber.Write(msg, AsnType.OctetString, community);
            Ber.Write(msg, pdu, body.ToArray());
            var m = new MemoryStream();
            Ber.Write(m, AsnType.Sequence, msg.ToArray());
            return m.ToArray();
        }

        /// <summary>
        /// Only the first n bytes are copied, so Read's bounds checks stop at the datagram's end
        /// and not at the buffer's end. The version and community are read only to be skipped.
        /// </summary>
        static bool Decode(byte[] d, int n, int id, out int status, out int index, out List<VarBind> got)
        {
            status = index = 0;
            got = null;
            byte[] data = new byte[n];
            Array.Copy(d, data, n);
            int pos = 0, s, len;
            Ber.Read(data, ref pos, out s, out len);
            // pos = s steps into the outer SEQUENCE instead of past it. The same step at the PDU
            // and at the varbind list descends into those too.
            pos = s;
            Ber.ReadInteger(data, ref pos);                                  // version
            Ber.Read(data, ref pos, out s, out len);                         // community
            if (Ber.Read(data, ref pos, out s, out len) != ResponsePdu) return false;
            pos = s;
            if (Ber.ReadInteger(data, ref pos) != id) return false;
            status = (int)Ber.ReadInteger(data, ref pos);
            index = (int)Ber.ReadInteger(data, ref pos);
            int end;
            Ber.Read(data, ref pos, out s, out len);
            pos = s;
            end = s + len;
            got = new List<VarBind>();
            while (pos < end)
            {
                Ber.Read(data, ref pos, out s, out len);
                int p = s;
                int os, ol, vs, vl;
                Ber.Read(data, ref p, out os, out ol);
                byte type = Ber.Read(data, ref p, out vs, out vl);
                byte[] value = new byte[vl];
                Array.Copy(data, vs, value, 0, vl);
                // Each varbind is an OID TLV followed by a value TLV, whose tag and raw bytes are
                // kept as they are.
                got.Add(new VarBind(Ber.DecodeOid(data, os, ol), type, value));
            }
            return true;
        }
    }
}
