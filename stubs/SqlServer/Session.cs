// Stand-in for SQL Server (a TDS server handing statements on to PostgreSQL): one TDS connection,
// served with one PostgreSQL connection. Speaks TDS 7.4 without encryption, as Mono's SqlClient does.
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

class Session
{
    public static string PgConnectionString;
    static int lastSpid = 50;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    const int PacketSize = 4096;

    readonly TcpClient client;
    readonly int spid = Interlocked.Increment(ref lastSpid);
    NetworkStream net;
    NpgsqlConnection pg;
    readonly MemoryStream buf = new MemoryStream();
    BinaryWriter w;

    public Session(TcpClient client) { this.client = client; w = new BinaryWriter(buf, Encoding.Unicode); }

    public void Run()
    {
        try
        {
            using (client)
            using (net = client.GetStream())
                while (ReadMessage(out byte type, out byte[] data))
                {
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(); break;
                        case 0x01: Execute(() => (Encoding.Unicode.GetString(data, HeadersLength(data), data.Length - HeadersLength(data)), new Dictionary<string, object>())); break;
                        case 0x03: Execute(() => ReadRpc(new Reader(data, HeadersLength(data)))); break;
                        case 0x06: Done(0x0020, 0); break; // attention: each request is already answered in full
                        default: Error(50000, $"TDS message type 0x{type:X2} is not supported by the stand-in"); Done(0x0002, 0); break;
                    }
                    Send(0x04);
                }
        }
        catch (IOException) { }
        catch (Exception e) { Console.WriteLine($"spid {spid}: {e}"); }
        finally { pg?.Dispose(); }
    }

    // ---- Packets ----

    // Reads one message, reassembled from its packets. The header's status bit 0x08 (reset connection,
    // sent after a pooled Close/Open) needs nothing here: the stand-in keeps no session state to reset.
    bool ReadMessage(out byte type, out byte[] data)
    {
        var msg = new MemoryStream();
        var head = new byte[8];
        type = 0;
        data = null;
        do
        {
            if (!ReadExact(head)) return false;
            type = head[0];
            var body = new byte[((head[2] << 8) | head[3]) - 8];
            if (!ReadExact(body)) return false;
            msg.Write(body);
        } while ((head[1] & 0x01) == 0);
        data = msg.ToArray();
        return true;
    }

    bool ReadExact(byte[] b)
    {
        for (int n = 0, r; n < b.Length; n += r)
            if ((r = net.Read(b, n, b.Length - n)) == 0) return false;
        return true;
    }

    void Send(byte type)
    {
        byte[] all = buf.ToArray();
        buf.SetLength(0);
        byte id = 1;
        for (int off = 0; off < all.Length || off == 0; off += PacketSize - 8)
        {
            int len = Math.Min(PacketSize - 8, all.Length - off);
            bool last = off + len >= all.Length;
            var head = new byte[] { type, (byte)(last ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), (byte)(spid >> 8), (byte)spid, id++, 0 };
            net.Write(head);
            net.Write(all, off, len);
            if (last) break;
        }
        net.Flush();
    }

    static int HeadersLength(byte[] d) => d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0;

    // ---- Login ----

    void PreLogin()
    {
        // Options VERSION, ENCRYPTION (2 = not supported: no TLS), INSTOPT, THREADID, MARS, then their data.
        byte[][] opts = { new byte[] { 16, 0, 0x10, 0x00, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, BitConverter.GetBytes(spid), new byte[] { 0 } };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            w.Write((byte)i); w.Write((byte)(off >> 8)); w.Write((byte)off);
            w.Write((byte)0); w.Write((byte)opts[i].Length);
            off += opts[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (byte[] o in opts) w.Write(o);
    }

    /// <summary>
    /// Any login is accepted because the user name and password in the login message are never
    /// read, unlike SQL Server, which rejects bad credentials with error 18456.
    /// </summary>
    void Login()
    {
        try
        {
            pg = new NpgsqlConnection(PgConnectionString);
            pg.Open();
        }
        catch (Exception e)
        {
            Error(4060, "Cannot open the PostgreSQL database behind the SQL Server stand-in: " + e.Message, 20);
            Done(0x0002, 0);
            return;
        }
        EnvChange(1, pg.Database, "master");
        Token(0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(Collation); t.Write((byte)0); });
        EnvChange(2, "us_english", "");
        Token(0xAD, t =>
        {
            t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 4 });
            BVarChar(t, "Microsoft SQL Server"); t.Write(new byte[] { 16, 0, 0x10, 0 });
        });
        // The packet size is fixed at 4096 whatever the client asked for, while SQL Server
        // normally grants the size the client requests in its login.
        EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
        Done(0, 0);
    }

    void EnvChange(byte kind, string now, string before) =>
        Token(0xE3, t => { t.Write(kind); BVarChar(t, now); BVarChar(t, before); });

    // ---- Requests ----

    // sp_executesql: the statement, its declarations, then the values, by name.
    static (string, Dictionary<string, object>) ReadRpc(Reader r)
    {
        int nameLength = r.U16();
        string proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Text(nameLength * 2);
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            throw new StandInError(2812, $"The stand-in runs only sp_executesql, not '{proc}'.");
        r.U16(); // option flags
        string sql = null;
        var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; !r.End && r.Peek() != 0xFF && r.Peek() != 0x80; i++)
        {
            string name = r.Text(r.U8() * 2);
            r.U8(); // status
            object value = r.Value();
            // The second argument, sp_executesql's declaration list, is skipped, so declared
            // parameter types play no part; values go to PostgreSQL with the types they arrived
            // in, whereas SQL Server first converts each value to its declared type.
            if (i == 0) sql = value as string;
            else if (i > 1) args[name.TrimStart('@')] = value;
        }
        return (sql, args);
    }

    void Execute(Func<(string Sql, Dictionary<string, object> Args)> read)
    {
        try
        {
            var (sql, args) = read();
            if (pg == null) throw new StandInError(18456, "Login first.");
            List<PgStatement> statements = TSql.Translate(sql ?? "");
            for (int i = 0; i < statements.Count; i++)
            {
                long mark = buf.Length;
                try { Run(statements[i], args, i < statements.Count - 1); }
                catch { buf.SetLength(mark); Console.WriteLine($"spid {spid}: failed: {statements[i].Sql}"); throw; }
            }
            if (statements.Count == 0) Done(0, 0);
        }
        catch (PostgresException e)
        {
            // Only these SQLSTATEs get the number SQL Server would give: 2627 for a duplicate key,
            // 241 or 245 for a failed conversion, 208 for an unknown table, 207 for an unknown
            // column and 102 for a syntax error. Every other PostgreSQL error reports 50000.
            int number = e.SqlState switch
            {
                "23505" => 2627, "22007" or "22008" => 241, "22P02" => 245, "42P01" => 208, "42703" => 207, "42601" => 102, _ => 50000
            };
            Console.WriteLine($"spid {spid}: {e.SqlState} {e.MessageText}");
            Error(number, e.MessageText);
            Done(0x0002, 0);
        }
        catch (Exception e)
        {
            Console.WriteLine($"spid {spid}: {e.Message}");
            Error(e is StandInError s ? s.Number : 50000, e.Message);
            Done(0x0002, 0);
        }
    }

    void Run(PgStatement st, Dictionary<string, object> args, bool more)
    {
        var values = st.Params.Select(n => args.TryGetValue(n, out object v) ? v
            : throw new StandInError(137, $"Must declare the scalar variable \"@{n}\".")).ToArray();
        long mark = buf.Length;
        try { Run(st.Sql, values, more); }
        catch (PostgresException e) when (e.SqlState == "22P02" && values.Contains(""))
        {
            buf.SetLength(mark);
            // SQL Server reads '' as 0 for an int: send 0 for each '' that PostgreSQL takes as an integer.
            string[] types = ParameterTypes(st.Sql);
            for (int i = 0; i < values.Length; i++)
                if ("".Equals(values[i]) && types[i] is "integer" or "smallint" or "bigint") values[i] = 0;
            Run(st.Sql, values, more);
        }
    }

    string[] ParameterTypes(string sql)
    {
        using (var prepare = new NpgsqlCommand("PREPARE stand_in_probe AS " + sql, pg)) prepare.ExecuteNonQuery();
        try
        {
            using var query = new NpgsqlCommand(
                "SELECT parameter_types::text[] FROM pg_prepared_statements WHERE name = 'stand_in_probe'", pg);
            return (string[])query.ExecuteScalar();
        }
        finally
        {
            using var drop = new NpgsqlCommand("DEALLOCATE stand_in_probe", pg);
            drop.ExecuteNonQuery();
        }
    }

    void Run(string sql, object[] values, bool more)
    {
        using var cmd = new NpgsqlCommand(sql, pg);
        foreach (object v in values)
        {
            // Strings go untyped, so that PostgreSQL converts them as SQL Server would ("5" to int, dates).
            var p = new NpgsqlParameter { Value = v ?? DBNull.Value };
            if (v is null or string) p.NpgsqlDbType = NpgsqlDbType.Unknown;
            cmd.Parameters.Add(p);
        }
        using NpgsqlDataReader r = cmd.ExecuteReader();
        ushort status = (ushort)(more ? 0x0001 : 0);
        if (r.FieldCount == 0)
        {
            r.Close();
            if (r.RecordsAffected >= 0) Done((ushort)(status | 0x0010), r.RecordsAffected);
            else Done(status, 0);
            return;
        }
        char[] kinds = ColMetadata(r);
        long rows = 0;
        for (; r.Read(); rows++)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < kinds.Length; i++) WriteValue(kinds[i], r.IsDBNull(i) ? null : r.GetValue(i));
        }
        Done((ushort)(status | 0x0010), rows, 0xC1);
    }

    // ---- Answers ----

    char[] ColMetadata(NpgsqlDataReader r)
    {
        var kinds = new char[r.FieldCount];
        w.Write((byte)0x81);
        w.Write((ushort)r.FieldCount);
        for (int i = 0; i < r.FieldCount; i++)
        {
            Type t = r.GetFieldType(i);
            // Column types are reduced to six kinds: decimal and float both go out as an 8-byte
            // float, and any type not listed goes out as NVARCHAR(MAX) text. SQL Server instead
            // describes each column by its declared type, so here a decimal reads back as a
            // double.
            kinds[i] = t == typeof(int) || t == typeof(short) ? 'i' : t == typeof(long) ? 'l'
                : t == typeof(double) || t == typeof(float) || t == typeof(decimal) ? 'f'
                : t == typeof(DateTime) ? 'd' : t == typeof(bool) ? 'b' : 's';
            w.Write(0); w.Write((ushort)0x0001); // user type, flags: nullable
            switch (kinds[i])
            {
                case 'i': w.Write(new byte[] { 0x26, 4 }); break;   // INTN 4
                case 'l': w.Write(new byte[] { 0x26, 8 }); break;   // INTN 8
                case 'f': w.Write(new byte[] { 0x6D, 8 }); break;   // FLTN 8
                case 'd': w.Write(new byte[] { 0x6F, 8 }); break;   // DATETIMEN 8
                case 'b': w.Write(new byte[] { 0x68, 1 }); break;   // BITN
                default: w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); break; // NVARCHAR(MAX)
            }
            BVarChar(w, r.GetName(i));
        }
        return kinds;
    }

    void WriteValue(char kind, object v)
    {
        if (kind == 's')
        {
            if (v == null) { w.Write(ulong.MaxValue); return; }
            byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
            w.Write((ulong)b.Length);
            if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
            w.Write(0);
            return;
        }
        if (v == null) { w.Write((byte)0); return; }
        switch (kind)
        {
            case 'i': w.Write((byte)4); w.Write(Convert.ToInt32(v)); break;
            case 'l': w.Write((byte)8); w.Write(Convert.ToInt64(v)); break;
            case 'f': w.Write((byte)8); w.Write(Convert.ToDouble(v)); break;
            case 'b': w.Write((byte)1); w.Write((bool)v ? (byte)1 : (byte)0); break;
            case 'd':
                var d = (DateTime)v;
                long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond); // 1/300 s
                int days = (int)(d.Date - new DateTime(1900, 1, 1)).TotalDays;
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                w.Write((byte)8); w.Write(days); w.Write((int)ticks);
                break;
        }
    }

    // SqlClient counts rows affected only from a DONE whose command is not SELECT (0xC1).
    void Done(ushort status, long rows, ushort command = 0)
    {
        w.Write((byte)0xFD); w.Write(status); w.Write(command); w.Write(rows);
    }

    void Error(int number, string message, byte severity = 16) => Token(0xAA, t =>
    {
        t.Write(number); t.Write((byte)1); t.Write(severity);
        t.Write((ushort)message.Length); t.Write(Encoding.Unicode.GetBytes(message));
        // The server name and the line number are fixed for every error, where SQL Server reports
        // its own name and the line of the batch that failed.
        BVarChar(t, "BRANEVEX-STAND-IN"); BVarChar(t, ""); t.Write(1);
    });

    // A token with a 2-byte length before its body.
    void Token(byte type, Action<BinaryWriter> body)
    {
        var ms = new MemoryStream();
        body(new BinaryWriter(ms));
        w.Write(type); w.Write((ushort)ms.Length); w.Write(ms.ToArray());
    }

    static void BVarChar(BinaryWriter t, string s)
    {
        t.Write((byte)s.Length); t.Write(Encoding.Unicode.GetBytes(s));
    }
}

class StandInError : Exception
{
    public readonly int Number;
    public StandInError(int number, string message) : base(message) { Number = number; }
}

// Reads the values of an RPC request.
class Reader
{
    readonly byte[] d;
    int pos;
    public Reader(byte[] data, int start) { d = data; pos = start; }
    public bool End => pos >= d.Length;
    public byte Peek() => d[pos];
    public byte U8() => d[pos++];
    public int U16() { pos += 2; return BitConverter.ToUInt16(d, pos - 2); }
    public int I32() { pos += 4; return BitConverter.ToInt32(d, pos - 4); }
    public byte[] Bytes(int n) { pos += n; return d[(pos - n)..pos]; }
    public string Text(int bytes) => Encoding.Unicode.GetString(Bytes(bytes));

    // A parameter's TYPE_INFO and value, as a .NET value (null for NULL).
    public object Value()
    {
        byte type = U8();
        switch (type)
        {
            case 0x26: case 0x6D: case 0x68: case 0x6F: // INTN, FLTN, BITN, DATETIMEN
            {
                U8();
                byte[] b = Bytes(U8());
                if (b.Length == 0) return null;
                if (type == 0x68) return b[0] != 0;
                if (type == 0x6D) return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                if (type == 0x6F)
                    return b.Length == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddTicks((long)Math.Round(BitConverter.ToInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                return b.Length switch { 1 => (object)(int)b[0], 2 => (int)BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // (N)VARCHAR, (N)CHAR, VARBINARY, BINARY
            {
                int max = U16();
                if (type != 0xA5 && type != 0xAD) Bytes(5); // collation
                byte[] b;
                if (max == 0xFFFF) b = Plp();
                else { int n = U16(); b = n == 0xFFFF ? null : Bytes(n); }
                if (b == null || type == 0xA5 || type == 0xAD) return b;
                return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
            }
            case 0x63: case 0x23: // NTEXT, TEXT
            {
                I32(); Bytes(5);
                int n = I32();
                if (n < 0) return null;
                return type == 0x63 ? Text(n) : Encoding.Latin1.GetString(Bytes(n));
            }
            default: throw new StandInError(50000, $"The stand-in does not take parameters of TDS type 0x{type:X2}.");
        }
    }

    // Partially length-prefixed value: 8-byte total (all ones = NULL), chunks, a 0-length chunk ends it.
    byte[] Plp()
    {
        if (BitConverter.ToUInt64(d, pos) == ulong.MaxValue) { pos += 8; return null; }
        pos += 8;
        var ms = new MemoryStream();
        for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
        return ms.ToArray();
    }
}
