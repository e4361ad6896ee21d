// SQL Server stand-in (a stub, not SQL Server): listens on 127.0.0.1, speaks the part of TDS 7.4
// that System.Data.SqlClient uses (PRELOGIN, LOGIN7, SQLBatch, RPC sp_executesql, result sets,
// row counts, errors) and hands every statement to PostgreSQL through Npgsql, one PostgreSQL
// connection per client connection, to the login's database (lower-cased; "master" or none means
// "postgres"). It rewrites only the T-SQL forms the project's own SQL uses and PostgreSQL lacks.
// Settings: settings.json beside the program (port, PostgreSQL connection string), or a path as
// the first argument.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Npgsql;

var settingsPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.json");
var settings = JsonDocument.Parse(File.ReadAllText(settingsPath)).RootElement;
int port = settings.TryGetProperty("port", out var p) ? p.GetInt32() : 1433;
string pgConn = settings.GetProperty("postgres").GetString();

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, pgConn).Run());
}

/// <summary>One client connection: TDS messages in, PostgreSQL work, TDS token streams out.</summary>
class TdsSession
{
    const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    const ushort CmdSelect = 0xC1, CmdOther = 0xC3;
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS

    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string pgConn;
    NpgsqlConnection pg;
    int packetSize = 4096;
    byte packetId;

    public TdsSession(TcpClient client, string pgConn)
    {
        this.client = client;
        this.pgConn = pgConn;
        net = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, body) = ReadMessage();
                if (body == null) break;
                switch (type)
                {
                    // The pre-login reply offers no encryption, whereas SQL Server can negotiate
                    // TLS, so a client that demands encryption cannot connect.
                    case PreLogin: Send(PreLoginReply()); break;
                    // Login never checks the user name or password, unlike SQL Server, which
                    // rejects bad credentials; it fails only when PostgreSQL cannot open the
                    // database.
                    case Login7: if (!Login(body)) return; break;
                    case SqlBatch:
                        int start = AllHeaders(body);
                        Send(Execute(Encoding.Unicode.GetString(body, start, body.Length - start), new List<NpgsqlParameter>(), false));
                        break;
                    case Rpc: RunRpc(body); break;
                    // Any other message type, such as a transaction-manager request or an
                    // attention, gets only an empty DONE here, while SQL Server acts on it.
                    default: { var w = new TokenWriter(); w.Done(0xFD, 0, 0, 0); Send(w.ToArray()); break; }
                }
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    // ---- packets ----

    (byte, byte[]) ReadMessage()
    {
        var data = new MemoryStream();
        byte type = 0;
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header)) return (0, null);
            type = header[0];
            int length = (header[2] << 8) | header[3];
            var payload = new byte[length - 8];
            if (!ReadExactly(payload)) return (0, null);
            data.Write(payload);
            if ((header[1] & 0x01) != 0) return (type, data.ToArray());
        }
    }

    bool ReadExactly(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = net.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    void Send(byte[] tokens)
    {
        int chunk = packetSize - 8;
        int offset = 0;
        do
        {
            int n = Math.Min(chunk, tokens.Length - offset);
            bool last = offset + n >= tokens.Length;
            var packet = new byte[n + 8];
            packet[0] = Reply;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = ++packetId;
            Array.Copy(tokens, offset, packet, 8, n);
            net.Write(packet);
            offset += n;
        } while (offset < tokens.Length);
    }

    // ---- login ----

    static byte[] PreLoginReply()
    {
        // options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator
        var options = new (byte token, byte[] data)[]
        {
            (0x00, new byte[] { 16, 0, 0x10, 0x00, 0, 0 }),
            (0x01, new byte[] { 0x02 }),
            (0x02, new byte[] { 0 }),
            (0x03, new byte[] { 0, 0, 0, 0 }),
            (0x04, new byte[] { 0 }),
        };
        var ms = new MemoryStream();
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            ms.WriteByte(token);
            ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
            ms.WriteByte((byte)(data.Length >> 8)); ms.WriteByte((byte)data.Length);
            offset += data.Length;
        }
        ms.WriteByte(0xFF);
        foreach (var (_, data) in options) ms.Write(data);
        return ms.ToArray();
    }

    bool Login(byte[] body)
    {
        int requested = BitConverter.ToInt32(body, 8);
        string database = LoginString(body, 68);
        var w = new TokenWriter();
        try
        {
            string pgDatabase = string.IsNullOrEmpty(database) || database.Equals("master", StringComparison.OrdinalIgnoreCase) ? "postgres" : database.ToLowerInvariant();
            pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(pgConn) { Database = pgDatabase, Pooling = false }.ConnectionString);
            pg.Open();
        }
        catch (Exception e)
        {
            w.Error(911, 16, $"Database '{database}' does not exist or cannot be opened. ({e.Message})");
            w.Done(0xFD, DoneError, 0, 0);
            Send(w.ToArray());
            return false;
        }
        if (requested >= 512 && requested <= 32767) packetSize = requested;
        w.EnvChange(1, string.IsNullOrEmpty(database) ? "master" : database, "master");
        w.EnvChangeBytes(7, Collation);
        w.EnvChange(4, packetSize.ToString(), "4096");
        // LOGINACK: interface SQL, TDS 7.4, program name, version 16.0
        var ack = new TokenWriter();
        ack.Byte(1);
        ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        ack.BVarChar("Microsoft SQL Server");
        ack.Bytes(new byte[] { 16, 0, 0, 0 });
        w.Byte(0xAD); w.UShort((ushort)ack.Length); w.Bytes(ack.ToArray());
        w.Done(0xFD, 0, 0, 0);
        Send(w.ToArray());
        return true;
    }

    static string LoginString(byte[] body, int at)
    {
        int offset = BitConverter.ToUInt16(body, at);
        int chars = BitConverter.ToUInt16(body, at + 2);
        return Encoding.Unicode.GetString(body, offset, chars * 2);
    }

    static int AllHeaders(byte[] body) => BitConverter.ToInt32(body, 0);

    // ---- RPC sp_executesql ----

    void RunRpc(byte[] body)
    {
        var r = new Reader(body, AllHeaders(body));
        ushort nameLen = r.UShort();
        // Only sp_executesql runs; any other name, or a procedure ID other than 10, ends in error
        // 2812, while SQL Server runs any stored procedure.
        string proc = nameLen == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Chars(nameLen);
        r.UShort(); // option flags
        var values = new List<(string name, object value)>();
        while (r.Position < body.Length)
        {
            string name = r.Chars(r.Byte());
            // Parameter status flags are ignored, so output parameters never come back to the
            // client, unlike SQL Server.
            r.Byte(); // status flags
            values.Add((name, r.TypedValue()));
        }
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
        {
            var w = new TokenWriter();
            w.Error(2812, 16, $"Could not find stored procedure '{proc}'.");
            w.Done(0xFE, DoneError, 0, 0);
            Send(w.ToArray());
            return;
        }
        // values[0] is the statement, values[1] its declarations, then the named parameters
        var parameters = values.Skip(2).Select(v => new NpgsqlParameter(v.name.TrimStart('@'), v.value ?? DBNull.Value)).ToList();
        Send(Execute((string)values[0].value, parameters, true));
    }

    // ---- execution ----

    static readonly (Regex, string)[] Rewrites =
    {
        (new Regex(@"\bNVARCHAR\s*\(\s*MAX\s*\)", RegexOptions.IgnoreCase), "TEXT"),
        (new Regex(@"\bNVARCHAR\b", RegexOptions.IgnoreCase), "VARCHAR"),
        (new Regex(@"\bDATETIME\b", RegexOptions.IgnoreCase), "TIMESTAMP"),
        (new Regex(@"\bIDENTITY\s*\(\s*1\s*,\s*1\s*\)", RegexOptions.IgnoreCase), "GENERATED BY DEFAULT AS IDENTITY"),
        (new Regex(@"\bGETDATE\s*\(\s*\)", RegexOptions.IgnoreCase), "LOCALTIMESTAMP"),
        (new Regex(@"\bSCOPE_IDENTITY\s*\(\s*\)", RegexOptions.IgnoreCase), "lastval()"),
    };

    public static string Rewrite(string sql)
    {
        // Only these six textual rewrites are applied; any other T-SQL reaches PostgreSQL
        // unchanged and fails there if PostgreSQL lacks it.
        foreach (var (pattern, replacement) in Rewrites) sql = pattern.Replace(sql, replacement);
        return sql;
    }

    byte[] Execute(string sql, List<NpgsqlParameter> parameters, bool rpc)
    {
        byte doneToken = rpc ? (byte)0xFF : (byte)0xFD;
        var w = new TokenWriter();
        try
        {
            using var cmd = new NpgsqlCommand(Rewrite(sql), pg);
            cmd.Parameters.AddRange(parameters.ToArray());
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                var kinds = w.ColMetadata(reader);
                long rows = 0;
                while (reader.Read())
                {
                    w.Row(reader, kinds);
                    rows++;
                }
                w.Done(doneToken, DoneMore | DoneCount, CmdSelect, rows);
            } while (reader.NextResult());
            reader.Close();
            if (reader.RecordsAffected >= 0) w.Done(doneToken, DoneMore | DoneCount, CmdOther, reader.RecordsAffected);
        }
        catch (Exception e) when (e is NpgsqlException || e is InvalidOperationException || e is InvalidCastException)
        {
            w = new TokenWriter();
            // Every failure is reported as error 50000, severity 16, rather than SQL Server's own
            // error numbers, so code that checks SqlException.Number sees only 50000.
            w.Error(50000, 16, e.Message);
            if (rpc) w.Done(0xFE, DoneError, 0, 0);
            else w.Done(0xFD, DoneError, 0, 0);
            return w.ToArray();
        }
        if (rpc)
        {
            // The return status is always 0, whatever the statement did.
            w.Byte(0x79); w.Int(0); // RETURNSTATUS
            w.Done(0xFE, 0, 0, 0);
        }
        else w.Done(0xFD, 0, 0, 0);
        return w.ToArray();
    }
}

/// <summary>Reads TDS values from an RPC request.</summary>
class Reader
{
    readonly byte[] data;
    public int Position;

    public Reader(byte[] data, int position)
    {
        this.data = data;
        Position = position;
    }

    public byte Byte() => data[Position++];
    public ushort UShort() { var v = BitConverter.ToUInt16(data, Position); Position += 2; return v; }
    public int Int() { var v = BitConverter.ToInt32(data, Position); Position += 4; return v; }
    public byte[] Bytes(int n) { var v = data[Position..(Position + n)]; Position += n; return v; }
    public string Chars(int n) => Encoding.Unicode.GetString(Bytes(n * 2));

    /// <summary>TYPE_INFO followed by the value, for the types SqlClient sends as parameters.</summary>
    public object TypedValue()
    {
        byte type = Byte();
        switch (type)
        {
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, VARCHAR, CHAR
            {
                ushort max = UShort();
                Bytes(5); // collation
                bool unicode = type == 0xE7 || type == 0xEF;
                byte[] raw = max == 0xFFFF ? Plp() : VarLen();
                return raw == null ? null : (unicode ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw));
            }
            case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
            {
                Byte(); // max length
                int len = Byte();
                if (len == 0) return null;
                var b = Bytes(len);
                return type switch
                {
                    0x68 => b[0] != 0,
                    0x6D => len == 4 ? (double)BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                    0x6F => len == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0)),
                    _ => len switch { 1 => (int)b[0], 2 => (int)BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => (object)BitConverter.ToInt64(b) },
                };
            }
            case 0xA5: case 0xAD: // VARBINARY, BINARY
            {
                ushort max = UShort();
                return max == 0xFFFF ? Plp() : VarLen();
            }
            default:
                throw new InvalidOperationException($"TDS parameter type 0x{type:X2} is not handled by the stand-in");
        }
    }

    byte[] VarLen()
    {
        ushort len = UShort();
        return len == 0xFFFF ? null : Bytes(len);
    }

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(Bytes(8));
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        int chunk;
        while ((chunk = Int()) != 0) ms.Write(Bytes(chunk));
        return ms.ToArray();
    }
}

/// <summary>Writes a TDS token stream.</summary>
class TokenWriter
{
    public enum Kind { Int, BigInt, Bit, Float, DateTime, Text }

    readonly MemoryStream ms = new();
    public long Length => ms.Length;
    public byte[] ToArray() => ms.ToArray();
    public void Byte(byte b) => ms.WriteByte(b);
    public void Bytes(byte[] b) => ms.Write(b);
    public void UShort(ushort v) => ms.Write(BitConverter.GetBytes(v));
    public void Int(int v) => ms.Write(BitConverter.GetBytes(v));
    public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    void UsVarChar(string s) { UShort((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void Done(byte token, ushort status, ushort curCmd, long rows)
    {
        Byte(token); UShort(status); UShort(curCmd); ms.Write(BitConverter.GetBytes(rows));
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        var body = new TokenWriter();
        body.Byte(type); body.BVarChar(newValue); body.BVarChar(oldValue);
        Byte(0xE3); UShort((ushort)body.Length); Bytes(body.ToArray());
    }

    public void EnvChangeBytes(byte type, byte[] newValue)
    {
        Byte(0xE3); UShort((ushort)(3 + newValue.Length));
        Byte(type); Byte((byte)newValue.Length); Bytes(newValue); Byte(0);
    }

    public void Error(int number, byte severity, string message)
    {
        var body = new TokenWriter();
        body.Int(number); body.Byte(1); body.Byte(severity);
        body.UsVarChar(message.Length > 4000 ? message[..4000] : message);
        body.BVarChar("standin"); body.BVarChar(""); body.Int(1);
        Byte(0xAA); UShort((ushort)body.Length); Bytes(body.ToArray());
    }

    static Kind KindOf(string pgType) => pgType switch
    {
        "integer" or "smallint" => Kind.Int,
        "bigint" => Kind.BigInt,
        "boolean" => Kind.Bit,
        "double precision" or "real" or "numeric" => Kind.Float,
        _ when pgType.StartsWith("timestamp") || pgType == "date" => Kind.DateTime,
        _ => Kind.Text,
    };

    public Kind[] ColMetadata(NpgsqlDataReader reader)
    {
        var kinds = new Kind[reader.FieldCount];
        Byte(0x81); UShort((ushort)reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            kinds[i] = KindOf(reader.GetDataTypeName(i));
            Int(0); UShort(0x0001); // user type, flags: nullable
            switch (kinds[i])
            {
                case Kind.Int: Byte(0x26); Byte(4); break;
                case Kind.BigInt: Byte(0x26); Byte(8); break;
                case Kind.Bit: Byte(0x68); Byte(1); break;
                // numeric is sent as an 8-byte float, so decimal values reach the client as double
                // rather than decimal as SQL Server would send; any unlisted type goes out as
                // nvarchar(max) text.
                case Kind.Float: Byte(0x6D); Byte(8); break;
                case Kind.DateTime: Byte(0x6F); Byte(8); break;
                default: Byte(0xE7); UShort(0xFFFF); Bytes(TdsSession.Collation); break;
            }
            BVarChar(reader.GetName(i));
        }
        return kinds;
    }

    public void Row(NpgsqlDataReader reader, Kind[] kinds)
    {
        Byte(0xD1);
        for (int i = 0; i < kinds.Length; i++)
        {
            bool isNull = reader.IsDBNull(i);
            switch (kinds[i])
            {
                case Kind.Int: if (isNull) Byte(0); else { Byte(4); Int(Convert.ToInt32(reader.GetValue(i))); } break;
                case Kind.BigInt: if (isNull) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes(reader.GetInt64(i))); } break;
                case Kind.Bit: if (isNull) Byte(0); else { Byte(1); Byte((byte)(reader.GetBoolean(i) ? 1 : 0)); } break;
                case Kind.Float: if (isNull) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(reader.GetValue(i)))); } break;
                case Kind.DateTime:
                    if (isNull) Byte(0);
                    else
                    {
                        var d = reader.GetDateTime(i);
                        var since = d - new DateTime(1900, 1, 1);
                        Byte(8); Int(since.Days);
                        Bytes(BitConverter.GetBytes((uint)Math.Round((since - TimeSpan.FromDays(since.Days)).TotalMilliseconds * 0.3)));
                    }
                    break;
                default:
                    if (isNull) { Bytes(BitConverter.GetBytes(ulong.MaxValue)); break; }
                    var text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture));
                    Bytes(BitConverter.GetBytes((ulong)text.Length));
                    if (text.Length > 0) { Int(text.Length); Bytes(text); }
                    Int(0);
                    break;
            }
        }
    }
}
