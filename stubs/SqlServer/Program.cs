// Stand-in for SQL Server: speaks TDS on 127.0.0.1 to SqlClient, lets any login in (no TLS) and runs
// each statement on an in-memory SQLite database. Start: dotnet run -- PORT SCRIPT.sql...
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

// Holds everything in one in-memory SQLite database that all connections share and that starts
// from the given scripts on each run. Each statement runs as SQLite SQL after two rewrites,
// whereas SQL Server keeps its databases and runs T-SQL.
var db = new SqliteConnection("Data Source=:memory:");
db.Open();
long rowversion = 0;
// Only the second and day units are known, so any other DATEADD or DATEDIFF unit fails with a
// KeyNotFoundException message, while SQL Server accepts every datepart.
var units = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase) { ["second"] = TimeSpan.TicksPerSecond, ["day"] = TimeSpan.TicksPerDay };
db.CreateFunction("GETDATE", () => Text(DateTime.Now));
db.CreateFunction("DATEADD", (string unit, double? number, string date) => date == null || number == null ? null : Text(Date(date).AddTicks((long)number.Value * units[unit])));
db.CreateFunction("DATEDIFF", (string unit, string start, string end) => start == null || end == null ? (long?)null : Date(end).Ticks / units[unit] - Date(start).Ticks / units[unit]);
// One counter for the database, 8 bytes most significant first, so that blobs order as numbers.
db.CreateFunction("NEXT_ROWVERSION", () => BitConverter.GetBytes(++rowversion).Reverse().ToArray());

foreach (var script in args.Skip(1))
{
    Query(File.ReadAllText(script), []).ExecuteNonQuery();
}
var triggers = new List<string>();
using (var reader = Query("SELECT m.name, c.name FROM sqlite_master m, pragma_table_info(m.name) c WHERE lower(c.type) = 'rowversion'", []).ExecuteReader())
{
    while (reader.Read())
    {
        triggers.AddRange(new[] { "INSERT", "UPDATE" }.Select(when => $"CREATE TRIGGER {reader[0]}_{when} AFTER {when} ON {reader[0]} BEGIN UPDATE {reader[0]} SET {reader[1]} = NEXT_ROWVERSION() WHERE rowid = NEW.rowid; END"));
    }
}
triggers.ForEach(trigger => Query(trigger, []).ExecuteNonQuery());

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{args[0]}");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)) { IsBackground = true }.Start();
}

SqliteCommand Query(string sql, List<(string, object)> parameters)
{
    var command = db.CreateCommand();
    command.CommandText = Regex.Replace(Regex.Replace(sql, @"\(max\)", "", RegexOptions.IgnoreCase), @"\b(DATEADD|DATEDIFF)\s*\(\s*(\w+)\s*,", "$1('$2',", RegexOptions.IgnoreCase);
    foreach (var (name, value) in parameters)
    {
        command.Parameters.AddWithValue(name, value);
    }
    return command;
}

void Serve(TcpClient client)
{
    using var stream = client.GetStream();
    try
    {
        while (true)
        {
            var (type, data) = Receive(stream);
            var w = new BinaryWriter(new MemoryStream());
            try
            {
                if (type == 0x12)
                {
                    // PRELOGIN: VERSION and ENCRYPTION (2 = not supported).
                    w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                }
                else if (type == 0x10)
                {
                    // LOGIN7: the collation, LOGINACK and DONE.
                    var name = Encoding.Unicode.GetBytes("SqlServer");
                    w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0, 0xAD, (byte)(10 + name.Length), 0, 1, 0x74, 0, 0, 4, (byte)(name.Length / 2) });
                    w.Write(name);
                    w.Write(new byte[] { 16, 0, 0, 0 });
                    Done(w, 0, 0, 0);
                }
                else
                {
                    // A SQL batch, or an RPC of sp_executesql: the statement, the declarations, then one
                    // value per declared name.
                    var r = new BinaryReader(new MemoryStream(data));
                    r.BaseStream.Position = r.ReadInt32() + (type == 0x03 ? 6 : 0);
                    var values = new List<(string, object)>();
                    while (type == 0x03 && r.BaseStream.Position < data.Length)
                    {
                        var name = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte()));
                        r.ReadByte();
                        values.Add((name, ReadValue(r)));
                    }
                    // Statements of all connections run one at a time under this lock, whereas SQL
                    // Server runs sessions at once.
                    lock (db)
                    {
                        Run(w, type == 0x03 ? (string)values[0].Item2 : Encoding.Unicode.GetString(r.ReadBytes(data.Length)), values.Skip(2).ToList());
                    }
                }
            }
            catch (Exception e)
            {
                w.BaseStream.SetLength(0);
                Error(w, e.Message);
            }
            Send(stream, ((MemoryStream)w.BaseStream).ToArray());
        }
    }
    catch (IOException)
    {
        // The client closed the connection.
    }
}

void Run(BinaryWriter w, string sql, List<(string, object)> parameters)
{
    using var command = Query(sql, parameters);
    using var reader = command.ExecuteReader();
    if (reader.FieldCount == 0)
    {
        Done(w, 0x10, 0, reader.RecordsAffected);
        return;
    }
    // A declared column type gives the result's type; a computed column follows its value.
    var types = Enumerable.Range(0, reader.FieldCount).Select(i => TypeInfo(reader.GetDataTypeName(i).ToLower())).ToArray();
    w.Write((byte)0x81);
    w.Write((ushort)types.Length);
    for (int i = 0; i < types.Length; i++)
    {
        w.Write(0);
        w.Write((ushort)9);
        w.Write(types[i]);
        w.Write((byte)reader.GetName(i).Length);
        w.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
    }
    int count = 0;
    for (; reader.Read(); count++)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < types.Length; i++)
        {
            WriteValue(w, types[i], reader.GetValue(i));
        }
    }
    Done(w, 0x10, 0xC1, count);
}

static (int, byte[]) Receive(Stream stream)
{
    var body = new MemoryStream();
    var header = new byte[8];
    do
    {
        stream.ReadExactly(header);
        var part = new byte[(header[2] << 8 | header[3]) - 8];
        stream.ReadExactly(part);
        body.Write(part);
    }
    while ((header[1] & 1) == 0);
    return (header[0], body.ToArray());
}

static void Send(Stream stream, byte[] data)
{
    for (int at = 0, id = 1; ; id++)
    {
        int n = Math.Min(4088, data.Length - at);
        bool last = at + n == data.Length;
        stream.Write([4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id, 0]);
        stream.Write(data, at, n);
        at += n;
        if (last)
        {
            return;
        }
    }
}

static void Done(BinaryWriter w, ushort status, ushort command, long count)
{
    w.Write((byte)0xFD);
    w.Write(status);
    w.Write(command);
    w.Write(count);
}

static void Error(BinaryWriter w, string message)
{
    var text = Encoding.Unicode.GetBytes(message);
    w.Write((byte)0xAA);
    w.Write((ushort)(text.Length + 14));
    // Every failure goes out as error number 50000 at severity 16 with the SQLite or .NET message,
    // in place of SQL Server's own error numbers.
    w.Write(50000);
    w.Write(new byte[] { 1, 16 });
    w.Write((ushort)message.Length);
    w.Write(text);
    w.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
    Done(w, 2, 0, 0);
}

static string Text(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

static DateTime Date(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture);

// Column types without a case here, such as decimal, float or real, are sent as nvarchar text,
// whereas SQL Server keeps the declared type.
static byte[] TypeInfo(string type) => type switch
{
    "uniqueidentifier" => [0x24, 16],
    "bigint" => [0x26, 8],
    "smallint" => [0x26, 2],
    "int" or "integer" => [0x26, 4],
    "bit" => [0x68, 1],
    "datetime" => [0x6F, 8],
    "rowversion" or "blob" => [0xA5, 0x40, 0x1F],
    _ => [0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34],
};

static void WriteValue(BinaryWriter w, byte[] info, object value)
{
    var type = info[0];
    if (value is DBNull)
    {
        w.Write(type == 0xE7 ? [0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF] : type == 0xA5 ? [0xFF, 0xFF] : new byte[] { 0 });
        return;
    }
    switch (type)
    {
        case 0x24:
            w.Write((byte)16);
            w.Write(Guid.Parse((string)value).ToByteArray());
            break;
        case 0x6F:
            var date = Date((string)value);
            w.Write((byte)8);
            w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
            w.Write((uint)Math.Round(date.TimeOfDay.Ticks * 3 / 100000.0));
            break;
        case 0xA5:
            w.Write((ushort)((byte[])value).Length);
            w.Write((byte[])value);
            break;
        case 0xE7:
            var text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
            w.Write((ulong)text.Length);
            if (text.Length > 0)
            {
                w.Write(text.Length);
                w.Write(text);
            }
            w.Write(0);
            break;
        default:
            // INTN and BITN: as many bytes of the integer as the type holds.
            w.Write(info[1]);
            w.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, info[1]);
            break;
    }
}

// A parameter's TYPE_INFO and value, as SQLite takes it: integers, text for uniqueidentifier and
// datetime, double for decimal.
static object ReadValue(BinaryReader r)
{
    var type = r.ReadByte();
    if (type == 0xE7 || type == 0xA5)
    {
        // NVARCHAR (with its collation) and VARBINARY; a maximum length of 0xFFFF sends PLP chunks.
        var max = r.ReadUInt16();
        r.ReadBytes(type == 0xE7 ? 5 : 0);
        var data = new MemoryStream();
        if (max < 0xFFFF)
        {
            var length = r.ReadUInt16();
            if (length == 0xFFFF)
            {
                return DBNull.Value;
            }
            data.Write(r.ReadBytes(length));
        }
        else if (r.ReadUInt64() == ulong.MaxValue)
        {
            return DBNull.Value;
        }
        for (uint n; max == 0xFFFF && (n = r.ReadUInt32()) != 0;)
        {
            data.Write(r.ReadBytes((int)n));
        }
        return type == 0xE7 ? Encoding.Unicode.GetString(data.ToArray()) : data.ToArray();
    }
    var info = r.ReadBytes(type == 0x6A || type == 0x6C ? 3 : 1);
    var bytes = r.ReadBytes(r.ReadByte());
    // Parameter types without a case here make the whole request fail, though SQL Server accepts
    // them.
    return bytes.Length == 0 ? DBNull.Value : type switch
    {
        0x26 or 0x68 => (long)new BigInteger(bytes),
        0x24 => new Guid(bytes).ToString(),
        0x6F => Text(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes)).AddTicks(BitConverter.ToUInt32(bytes, 4) * 100000L / 3)),
        0x6A or 0x6C => (bytes[0] == 1 ? 1 : -1) * (double)new BigInteger(bytes[1..], isUnsigned: true) / Math.Pow(10, info[2]),
        _ => throw new NotSupportedException($"parameter type 0x{type:X2}"),
    };
}
