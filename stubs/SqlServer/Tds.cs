// STAND-IN for Microsoft SQL Server, for machines that have none. It is not SQL Server: it speaks
// as much of TDS 7.4 as System.Data.SqlClient needs (PRELOGIN without encryption, LOGIN7 with any
// SSPI token, SQL batches and RPC calls) and runs each statement on a SQLite file through TSql.
// Usage: SqlServer PORT DATABASE FILE [SCHEMA]
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
    static void Main(string[] args)
    {
        var db = new TSql(args[2], args.Length > 3 ? args[3] : null);
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0] + ", database " + args[1]);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new TdsConnection(client, db, args[1]).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>A TDS token stream being built.</summary>
class Tokens
{
    public readonly MemoryStream Buffer = new MemoryStream();
    public Tokens U8(int v) { Buffer.WriteByte((byte)v); return this; }
    public Tokens U16(int v) { return Raw(BitConverter.GetBytes((ushort)v)); }
    public Tokens U32(long v) { return Raw(BitConverter.GetBytes((uint)v)); }
    public Tokens U64(ulong v) { return Raw(BitConverter.GetBytes(v)); }
    public Tokens Raw(byte[] b) { Buffer.Write(b, 0, b.Length); return this; }
    public Tokens BVarChar(string s) { U8(s.Length); return Raw(Encoding.Unicode.GetBytes(s)); }
    public Tokens UsVarChar(string s) { U16(s.Length); return Raw(Encoding.Unicode.GetBytes(s)); }
    /// <summary>A token whose body starts with its own two-byte length.</summary>
    public Tokens Sized(int token, Action<Tokens> body)
    {
        var t = new Tokens();
        body(t);
        U8(token).U16((int)t.Buffer.Length);
        return Raw(t.Buffer.ToArray());
    }
    public Tokens Done(int token, int status, int curCmd, long rows) { return U8(token).U16(status).U16(curCmd).U64((ulong)rows); }
    public Tokens Error(int number, int severity, string message)
    {
        return Sized(0xAA, t => t.U32(number).U8(1).U8(severity).UsVarChar(message).BVarChar("StandIn").BVarChar("").U32(1));
    }
}

class TdsConnection
{
    // SQL_Latin1_General_CP1_CI_AS
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    const int DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
    const int SELECT = 0xC1;

    readonly TcpClient Client;
    readonly Stream Net;
    readonly TSql Db;
    readonly string Database;
    int PacketSize = 4096;

    public TdsConnection(TcpClient client, TSql db, string database)
    {
        Client = client;
        Net = client.GetStream();
        Db = db;
        Database = database;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte[] msg;
                int type = Receive(out msg);
                if (type < 0) break;
                switch (type)
                {
                    case 0x12: Prelogin(); break;
                    case 0x10: Login(msg); break;
                    case 0x01: Batch(msg); break;
                    case 0x03: Rpc(msg); break;
                    case 0x06: Send(new Tokens().Done(0xFD, DONE_ATTN, 0, 0)); break;
                    default: Send(new Tokens().Done(0xFD, 0, 0, 0)); break;
                }
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        finally { Client.Close(); }
    }

    void ReadExactly(byte[] b)
    {
        int n = 0;
        while (n < b.Length)
        {
            int r = Net.Read(b, n, b.Length - n);
            if (r == 0) throw new IOException("closed");
            n += r;
        }
    }

    /// <summary>Reads one message, joining its packets; -1 when the client has gone.</summary>
    int Receive(out byte[] msg)
    {
        var all = new MemoryStream();
        int type = -1;
        var header = new byte[8];
        try
        {
            while (true)
            {
                ReadExactly(header);
                if (type < 0) type = header[0];
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                ReadExactly(body);
                all.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) break;
            }
        }
        catch (IOException) { msg = null; return -1; }
        msg = all.ToArray();
        return type;
    }

    void Send(Tokens tokens)
    {
        byte[] data = tokens.Buffer.ToArray();
        int chunk = PacketSize - 8, id = 1;
        for (int pos = 0; pos == 0 || pos < data.Length; pos += chunk)
        {
            int len = Math.Min(chunk, data.Length - pos);
            bool last = pos + len >= data.Length;
            var packet = new byte[len + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((len + 8) >> 8);
            packet[3] = (byte)(len + 8);
            packet[5] = 0x33;
            packet[6] = (byte)id++;
            Array.Copy(data, pos, packet, 8, len);
            Net.Write(packet, 0, packet.Length);
            if (last) break;
        }
        Net.Flush();
    }

    void Prelogin()
    {
        // VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS off
        byte[][] values = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var t = new Tokens();
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            t.U8(i).U8(offset >> 8).U8(offset).U8(0).U8(values[i].Length);
            offset += values[i].Length;
        }
        t.U8(0xFF);
        foreach (var v in values) t.Raw(v);
        Send(t);
    }

    static string Utf16(byte[] b, int offset, int chars) { return Encoding.Unicode.GetString(b, offset, chars * 2); }

    void Login(byte[] msg)
    {
        // The SSPI (Kerberos) token is accepted as it is: the stand-in checks no sign-in.
        int requested = BitConverter.ToInt32(msg, 8);
        // Only the requested packet size and the database name are read from LOGIN7, so the user
        // name and password of a SQL login go unchecked as well, whereas SQL Server refuses a
        // wrong password.
        string database = Utf16(msg, BitConverter.ToUInt16(msg, 68), BitConverter.ToUInt16(msg, 70));
        var t = new Tokens();
        if (database.Length > 0 && !database.Equals(Database, StringComparison.OrdinalIgnoreCase))
        {
            t.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
            Send(t.Done(0xFD, DONE_ERROR, 0, 0));
            return;
        }
        t.Sized(0xE3, e => e.U8(1).BVarChar(Database).BVarChar("master"));
        t.Sized(0xE3, e => e.U8(7).U8(5).Raw(Collation).U8(0));
        t.Sized(0xAD, e => e.U8(1).Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 }).BVarChar("Microsoft SQL Server").Raw(new byte[] { 16, 0, 0, 0 }));
        if (requested >= 512 && requested <= 32767) PacketSize = requested;
        t.Sized(0xE3, e => e.U8(4).BVarChar(PacketSize.ToString()).BVarChar("4096"));
        Send(t.Done(0xFD, 0, 0, 0));
    }

    void Batch(byte[] msg)
    {
        int headers = BitConverter.ToInt32(msg, 0);
        string sql = Encoding.Unicode.GetString(msg, headers, msg.Length - headers);
        var t = new Tokens();
        Results(t, Db.Run(sql, new List<KeyValuePair<string, object>>()), 0xFD, true);
        Send(t);
    }

    void Rpc(byte[] msg)
    {
        var r = new Reader(msg, BitConverter.ToInt32(msg, 0));
        int nameLen = r.U16();
        // For its system procedures SqlClient sends a number in place of a name. Only 10,
        // sp_executesql, is known here, and any other becomes "?". SQL Server also runs the
        // others, such as sp_prepare and sp_execute.
        string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Chars(nameLen);
        r.U16();
        var pars = new List<KeyValuePair<string, object>>();
        // Parameters are read only up to the first 0x80 or 0xFF, so further RPCs batched into the
        // same message are never run, whereas SQL Server runs each of them.
        while (r.Pos < msg.Length && msg[r.Pos] != 0x80 && msg[r.Pos] != 0xFF)
        {
            string name = r.Chars(r.U8());
            r.U8();
            pars.Add(new KeyValuePair<string, object>(name, r.Value()));
        }
        string sql;
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            sql = (string)pars[0].Value;
            pars.RemoveRange(0, Math.Min(2, pars.Count));
        }
        else sql = Db.Procedure(proc);
        // The return status is always 0 and no output parameter values are sent back. SQL Server
        // returns the procedure's own status and the value of each output parameter.
        var t = new Tokens();
        if (sql == null) t.Error(2812, 16, "Could not find stored procedure '" + proc + "'.").Done(0xFE, DONE_ERROR, 0, 0);
        else if (Results(t, Db.Run(sql, pars), 0xFF, false)) t.U8(0x79).U32(0).Done(0xFE, 0, 0, 0);
        Send(t);
    }

    /// <summary>Writes each result; false after an error, which ends the message itself.</summary>
    bool Results(Tokens t, List<TSql.Result> results, int doneToken, bool batch)
    {
        for (int i = 0; i < results.Count; i++)
        {
            var res = results[i];
            bool last = i == results.Count - 1;
            if (res.Error != null)
            {
                t.Error(50000, 16, res.Error);
                t.Done(batch ? 0xFD : 0xFE, DONE_ERROR, 0, 0);
                return false;
            }
            int more = batch && last ? 0 : DONE_MORE;
            if (res.Names == null)
            {
                t.Done(doneToken, DONE_COUNT | more, 0xC3, Math.Max(res.Affected, 0));
                continue;
            }
            var kinds = res.Kinds();
            t.U8(0x81).U16(res.Names.Length);
            // Columns are described only as nullable int, datetime, varbinary(max) or
            // nvarchar(max). SQL Server describes each column by its own type, length and
            // collation.
            for (int c = 0; c < kinds.Length; c++)
            {
                t.U32(0).U16(0x0001);
                switch (kinds[c])
                {
                    case TSql.Kind.Int: t.U8(0x26).U8(4); break;
                    case TSql.Kind.Date: t.U8(0x6F).U8(8); break;
                    case TSql.Kind.Bin: t.U8(0xA5).U16(0xFFFF); break;
                    default: t.U8(0xE7).U16(0xFFFF).Raw(Collation); break;
                }
                t.BVarChar(res.Names[c]);
            }
            foreach (var row in res.Rows)
            {
                t.U8(0xD1);
                for (int c = 0; c < kinds.Length; c++) WriteValue(t, kinds[c], row[c]);
            }
            t.Done(doneToken, DONE_COUNT | more, SELECT, res.Rows.Count);
        }
        if (batch && results.Count == 0) t.Done(0xFD, 0, 0, 0);
        return true;
    }

    static void WriteValue(Tokens t, TSql.Kind kind, object v)
    {
        if (kind == TSql.Kind.Bin || kind == TSql.Kind.Str)
        {
            if (v == null) { t.U64(ulong.MaxValue); return; }
            byte[] b = v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
            t.U64((ulong)b.Length);
            if (b.Length > 0) t.U32(b.Length).Raw(b);
            t.U32(0);
            return;
        }
        if (v == null) { t.U8(0); return; }
        switch (kind)
        {
            case TSql.Kind.Int: t.U8(4).U32(Convert.ToInt32(v)); break;
            case TSql.Kind.Date:
                var d = TSql.ToDate(v);
                t.U8(8).U32((d.Date - new DateTime(1900, 1, 1)).Days).U32((long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                break;
        }
    }
}

/// <summary>Reads RPC parameters as SqlClient writes them.</summary>
class Reader
{
    readonly byte[] B;
    public int Pos;
    public Reader(byte[] b, int pos) { B = b; Pos = pos; }
    public int U8() { return B[Pos++]; }
    public int U16() { Pos += 2; return BitConverter.ToUInt16(B, Pos - 2); }
    public long U32() { Pos += 4; return BitConverter.ToUInt32(B, Pos - 4); }
    public byte[] Bytes(long n) { var r = new byte[n]; Array.Copy(B, Pos, r, 0, n); Pos += (int)n; return r; }
    public string Chars(int n) { return Encoding.Unicode.GetString(Bytes(n * 2)); }

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(B, Pos);
        Pos += 8;
        if (total == ulong.MaxValue) return null;
        var all = new MemoryStream();
        for (long n = U32(); n > 0; n = U32()) all.Write(Bytes(n));
        return all.ToArray();
    }

    /// <summary>A TYPE_INFO and its value, as a value SQLite stores (null for NULL).</summary>
    public object Value()
    {
        int type = U8();
        switch (type)
        {
            case 0x26: case 0x6F:
                {
                    U8();
                    int len = U8();
                    return len == 0 ? null : Fixed(type, Bytes(len));
                }
            case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                {
                    int max = U16();
                    bool text = type != 0xA5 && type != 0xAD;
                    if (text) Bytes(5);
                    byte[] data;
                    if (max == 0xFFFF) data = Plp();
                    else { int len = U16(); data = len == 0xFFFF ? null : Bytes(len); }
                    if (data == null) return null;
                    if (!text) return data;
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }
            case 0x22:
                {
                    U32();
                    long len = U32();
                    return len == 0xFFFFFFFF ? null : Bytes(len);
                }
        }
        // Other parameter types, such as bit, float, decimal or uniqueidentifier, throw here,
        // whereas SQL Server accepts them.
        throw new NotSupportedException("TDS type 0x" + type.ToString("X2") + " is not supported by the stand-in");
    }

    static object Fixed(int type, byte[] b)
    {
        if (type == 0x26) return b.Length == 1 ? b[0] : b.Length == 2 ? BitConverter.ToInt16(b) : b.Length == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
        var day = new DateTime(1900, 1, 1);
        if (b.Length == 4) return TSql.Text(day.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2)));
        return TSql.Text(day.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3)));
    }
}
