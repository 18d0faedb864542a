// SQL Server stand-in: one client connection speaking TDS 7.4 (unencrypted), its SQL run on SQLite.
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public class Session
{
    readonly TcpClient client;
    readonly NetworkStream net;
    SqliteConnection db;
    SqliteTransaction tx;
    long txId;
    MemoryStream outBuf;
    BinaryWriter w;
    static readonly Encoding Gbk = Encoding.GetEncoding(936);

    public Session(TcpClient c) { client = c; net = c.GetStream(); }

    public void Run()
    {
        try
        {
            db = Program.Open();
            while (true)
            {
                var (type, msg) = ReadMessage();
                if (msg == null) break;
                w = new BinaryWriter(outBuf = new MemoryStream());
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(); break;
                    case 0x01: Batch(msg); break;
                    case 0x03: Rpc(msg); break;
                    case 0x0E: Transaction(msg); break;
                    case 0x06: Done(0xFD, 0x20, 0, 0); break;
                    default: Error("unsupported request " + type, 50000); Done(0xFD, 0x02, 0, 0); break;
                }
                Send(outBuf.ToArray());
            }
        }
        catch (IOException) { }
        finally { tx?.Dispose(); db?.Dispose(); client.Close(); }
    }

    (byte, byte[]) ReadMessage()
    {
        var msg = new MemoryStream();
        byte type = 0;
        while (true)
        {
            byte[] h = ReadExact(8);
            if (h == null) return (0, null);
            type = h[0];
            int len = (h[2] << 8) | h[3];
            msg.Write(ReadExact(len - 8));
            if ((h[1] & 1) != 0) return (type, msg.ToArray());
        }
    }

    byte[] ReadExact(int n)
    {
        var b = new byte[n];
        for (int got = 0; got < n;)
        {
            int r = net.Read(b, got, n - got);
            if (r == 0) return null;
            got += r;
        }
        return b;
    }

    void Send(byte[] payload)
    {
        const int max = 4096 - 8;
        byte id = 1;
        for (int off = 0; off == 0 || off < payload.Length; off += max, id++)
        {
            int n = Math.Min(max, payload.Length - off);
            bool last = off + n >= payload.Length;
            net.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id, 0 });
            net.Write(payload, off, n);
        }
    }

    void PreLogin()
    {
        byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int off = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++)
        {
            w.Write((byte)i); w.Write((byte)(off >> 8)); w.Write((byte)off); w.Write((byte)0); w.Write((byte)data[i].Length);
            off += data[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (var d in data) w.Write(d);
    }

    /// <summary>
    /// Any login is accepted, because the login packet's user name and password are never read; SQL
    /// Server authenticates them.
    /// </summary>
    void Login()
    {
        EnvChange(1, BVar("erp"), BVar("master"));
        // collation Chinese_PRC_CI_AS (LCID 0x0804): varchar parameters arrive in code page 936
        EnvChange(7, new byte[] { 5, 0x04, 0x08, 0xD0, 0x00, 0x00 }, new byte[] { 0 });
        EnvChange(4, BVar("4096"), BVar("4096"));
        var ack = new MemoryStream();
        var a = new BinaryWriter(ack);
        a.Write((byte)1); a.Write(new byte[] { 0x74, 0, 0, 4 }); a.Write(BVar("SQL Server stand-in")); a.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        w.Write((byte)0xAD); w.Write((ushort)ack.Length); w.Write(ack.ToArray());
        Done(0xFD, 0, 0, 0);
    }

    static byte[] BVar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

    void EnvChange(byte type, byte[] newV, byte[] oldV)
    {
        w.Write((byte)0xE3); w.Write((ushort)(1 + newV.Length + oldV.Length)); w.Write(type); w.Write(newV); w.Write(oldV);
    }

    void Done(byte token, ushort status, ushort cmd, long count)
    {
        w.Write(token); w.Write(status); w.Write(cmd); w.Write(count);
    }

    void Error(string message, int number)
    {
        var e = new MemoryStream();
        var b = new BinaryWriter(e);
        // Errors always carry state 1 and severity 16 in this stub, whatever the failure; SQL
        // Server varies both.
        b.Write(number); b.Write((byte)1); b.Write((byte)16);
        b.Write((ushort)message.Length); b.Write(Encoding.Unicode.GetBytes(message));
        b.Write(BVar("standin")); b.Write((byte)0); b.Write(1);
        w.Write((byte)0xAA); w.Write((ushort)e.Length); w.Write(e.ToArray());
    }

    static int SkipHeaders(byte[] msg) => BitConverter.ToInt32(msg, 0);

    void Transaction(byte[] msg)
    {
        int p = SkipHeaders(msg);
        int req = BitConverter.ToUInt16(msg, p);
        byte[] desc = BitConverter.GetBytes(txId);
        if (req == 5)
        {
            tx = db.BeginTransaction();
            desc = BitConverter.GetBytes(++txId);
            EnvChange(8, new byte[] { 8 }.Concat(desc).ToArray(), new byte[] { 0 });
        }
        else
        {
            // Every request other than begin and commit is treated as a rollback in this stub; SQL
            // Server handles each transaction-manager request by its own kind.
            if (req == 7) tx?.Commit(); else tx?.Rollback();
            tx?.Dispose();
            tx = null;
            EnvChange((byte)(req == 7 ? 9 : 10), new byte[] { 0 }, new byte[] { 8 }.Concat(desc).ToArray());
        }
        Done(0xFD, 0, 0, 0);
    }

    void Batch(byte[] msg)
    {
        int p = SkipHeaders(msg);
        string sql = Encoding.Unicode.GetString(msg, p, msg.Length - p);
        if (Run(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), 0xFD)) Done(0xFD, 0, 0, 0);
    }

    /// <summary>Runs each statement of a batch; answers result sets and counts. False after an error (already answered).</summary>
    bool Run(string sql, Dictionary<string, object> ps, byte doneToken)
    {
        List<string> statements;
        try { statements = TSql.Statements(sql); }
        catch (Exception ex) { Error("Incorrect syntax: " + ex.Message, 102); Done(0xFD, 0x02, 0, 0); return false; }
        foreach (string s in statements)
        {
            try
            {
                using var cmd = db.CreateCommand();
                cmd.Transaction = tx;
                cmd.CommandText = s;
                foreach (var t in TSql.Lex(s).Where(t => t.Kind == 4).Select(t => t.T).Distinct(StringComparer.OrdinalIgnoreCase))
                    cmd.Parameters.AddWithValue(t, ps.TryGetValue(t, out var v) && v != null ? v : DBNull.Value);
                using var reader = cmd.ExecuteReader();
                if (reader.FieldCount > 0)
                {
                    int rows = Rows(reader);
                    Done(doneToken, 0x11, 0xC1, rows);
                }
                else Done(doneToken, 0x11, 0xC3, Math.Max(0, reader.RecordsAffected));
            }
            catch (SqliteException ex)
            {
                Console.Error.WriteLine("error: {0}\n  in: {1}", ex.Message, s);
                Error(ex.Message, 50000);
                Done(0xFD, 0x02, 0, 0);
                return false;
            }
        }
        return true;
    }

    void Rpc(byte[] msg)
    {
        int p = SkipHeaders(msg);
        int nameLen = BitConverter.ToUInt16(msg, p); p += 2;
        string name;
        // Only procedure id 10 is recognised, as sp_executesql. Any other id becomes "?" and then
        // fails as an unknown stored procedure, whereas SQL Server runs it.
        if (nameLen == 0xFFFF) { name = BitConverter.ToUInt16(msg, p) == 10 ? "sp_executesql" : "?"; p += 2; }
        else { name = Encoding.Unicode.GetString(msg, p, nameLen * 2); p += nameLen * 2; }
        p += 2;
        var values = new List<(string, object)>();
        while (p < msg.Length)
        {
            string pn = Encoding.Unicode.GetString(msg, p + 1, msg[p] * 2); p += 1 + msg[p] * 2;
            p++; // status
            values.Add((pn, Param.Read(msg, ref p, Gbk)));
        }
        var ps = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var (n, v) in values) if (n != "") ps[n] = v;
        name = name.Replace("[", "").Replace("]", "");
        if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
        string body;
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) body = (string)values[0].Item2;
        else
        {
            using var cmd = db.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = "select body from __procs where name=@n";
            cmd.Parameters.AddWithValue("@n", name);
            body = cmd.ExecuteScalar() as string;
            if (body == null) { Error("Could not find stored procedure '" + name + "'.", 2812); Done(0xFE, 0x02, 0, 0); return; }
        }
        if (!Run(body, ps, 0xFF)) return;
        w.Write((byte)0x79); w.Write(0);
        Done(0xFE, 0, 0xE0, 0);
    }

    // ---- result sets ----
    enum Col { Int, BigInt, Dec, Float, Text, Bin }

    int Rows(SqliteDataReader reader)
    {
        int n = reader.FieldCount;
        var decl = new string[n];
        for (int i = 0; i < n; i++)
        {
            try { decl[i] = reader.GetDataTypeName(i).ToLowerInvariant(); } catch { decl[i] = ""; }
        }
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var r = new object[n];
            for (int i = 0; i < n; i++) r[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(r);
        }
        var types = new Col[n];
        for (int i = 0; i < n; i++) types[i] = TypeOf(decl[i], rows.Select(r => r[i]).Where(v => v != null).ToList());
        w.Write((byte)0x81); w.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            w.Write(0); w.Write((ushort)1);
            switch (types[i])
            {
                case Col.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                case Col.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                case Col.Dec: w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)38); w.Write((byte)4); break;
                case Col.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                case Col.Text: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(new byte[] { 0x04, 0x08, 0xD0, 0x00, 0x00 }); break;
                case Col.Bin: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
            }
            string name = reader.GetName(i);
            if (name.StartsWith('"')) name = name.Trim('"');
            w.Write(BVar(name));
        }
        foreach (var r in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < n; i++) WriteValue(types[i], r[i]);
        }
        return rows.Count;
    }

    static Col TypeOf(string decl, List<object> values)
    {
        // Column types are inferred from SQLite's declared type or from the values, so date and
        // time columns come back as text, whereas SQL Server returns them as datetime.
        if (decl.Contains("char") || decl.Contains("text") || decl.Contains("date") || decl.Contains("time")) return Col.Text;
        if (decl.Contains("dec") || decl.Contains("num") || decl.Contains("money")) return Col.Dec;
        if (decl.Contains("image") || decl.Contains("binary")) return Col.Bin;
        if (decl.Contains("bigint")) return Col.BigInt;
        if (decl is "int" or "tinyint" or "smallint" or "bit") return Col.Int;
        // no declared type (an expression): SQLite names the value's storage class; with no rows, a number
        if (values.Count == 0) return Col.Float;
        if (values.All(v => v is long)) return values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? Col.Int : Col.BigInt;
        if (values.All(v => v is long || v is double)) return Col.Float;
        return values.All(v => v is byte[]) ? Col.Bin : Col.Text;
    }

    static double? Number(object v)
    {
        if (v is long l) return l;
        if (v is double d) return d;
        string s = System.Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
        if (s == "") return 0;
        return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double x) ? x : null;
    }

    void WriteValue(Col type, object v)
    {
        double? num = v == null || type == Col.Text || type == Col.Bin ? null : Number(v);
        switch (type)
        {
            case Col.Int:
                if (num == null) w.Write((byte)0); else { w.Write((byte)4); w.Write((int)Math.Round(num.Value)); }
                break;
            case Col.BigInt:
                if (num == null) w.Write((byte)0); else { w.Write((byte)8); w.Write((long)Math.Round(num.Value)); }
                break;
            case Col.Float:
                if (num == null) w.Write((byte)0); else { w.Write((byte)8); w.Write(num.Value); }
                break;
            case Col.Dec:
                if (num == null) { w.Write((byte)0); break; }
                // Values are rounded to four places to fit the fixed scale 4 declared for every
                // decimal column, so a scale-6 value loses digits; SQL Server sends each column
                // with its own scale.
                decimal m = Math.Round((decimal)num.Value * 10000m);
                int[] bits = decimal.GetBits(m);
                w.Write((byte)17); w.Write((byte)(m < 0 ? 0 : 1));
                w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                break;
            case Col.Text:
            case Col.Bin:
                if (v == null) { w.Write(ulong.MaxValue); break; }
                byte[] data = v as byte[] ?? Encoding.Unicode.GetBytes(v is double d ? d.ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(v, CultureInfo.InvariantCulture));
                w.Write((ulong)data.Length);
                if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                w.Write(0);
                break;
        }
    }
}
