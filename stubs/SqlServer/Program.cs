// Stand-in for Microsoft SQL Server, which can't be had here. It speaks enough TDS on 127.0.0.1 for
// SqlMyTunesMC's own System.Data.SqlClient code: prelogin without encryption, one SQL login
// (Windows authentication is refused), SQL batches, RPC calls of stored procedures and sp_executesql with int,
// float, bit, datetime and string parameters, transactions, result sets and errors. Each database
// is a SQLite file in the data folder. CREATE [OR ALTER] PROCEDURE, DROP PROCEDURE [IF EXISTS] and
// EXEC name are kept by the stand-in; everything else, a procedure's body included, runs on SQLite
// with the parameters bound by name. A result column's type comes from its declared type or from
// the type of the CAST(... AS type) AS [name] that it is (INT, BIT, FLOAT, DATETIME, else string),
// or from its values where it has neither.
//
//   SqlServerStandIn --port 14330 --data DIR --user sa --password PWD [--load DB FILE.sql]...
//
// --load runs a file of GO-separated batches in database DB before listening.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Reads the command line, runs each --load file's GO-separated batches through a Session, then
    /// accepts connections on the loopback address and starts a background thread with a Connection
    /// for each. A Connection reads TDS messages, answers prelogin and login, and after a
    /// successful login owns one Session whose SQLite connection serves that client's batches, RPCs
    /// and transaction requests until the socket closes. Session stores procedure definitions as
    /// rows of its __procedures table and runs all other text through Run. Connection encodes Run's
    /// ResultSets as COLMETADATA, ROW and DONE tokens through TokenWriter.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 14330;
            string data = "sqldata", user = "sa", password = string.Empty;
            List<string[]> loads = new List<string[]>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--data": data = args[++i]; break;
                    case "--user": user = args[++i]; break;
                    case "--password": password = args[++i]; break;
                    case "--load": loads.Add(new[] { args[++i], args[++i] }); break;
                    default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
                }
            }
            Directory.CreateDirectory(data);
            foreach (string[] load in loads)
            {
                using (Session session = new Session(data, load[0]))
                {
                    foreach (string batch in Regex.Split(File.ReadAllText(load[1]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        if (batch.Trim() != string.Empty) session.Batch(batch);
                    }
                }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Connection(client, data, user, password).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>An error that goes back to the client as a SQL error.</summary>
    internal class SqlError : Exception
    {
        public readonly int Number;

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    internal enum Kind { Int, BigInt, Bit, Float, DateTime, String }

    internal class ResultSet
    {
        public string[] Names;
        public Kind[] Kinds;
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>One client's database: a SQLite connection and the procedures kept in it.</summary>
    internal sealed class Session : IDisposable
    {
        private const string Name = @"(?:(?:\[[^\]]*\]|\w+)\.)?(?:\[(?<name>[^\]]*)\]|(?<name>\w+))";
        private static readonly Regex CreateProcedure = new Regex(@"^CREATE\s+(?<alter>OR\s+ALTER\s+)?PROC(?:EDURE)?\s+" + Name + @"(?<rest>.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex DropProcedure = new Regex(@"^DROP\s+PROC(?:EDURE)?\s+(?<exists>IF\s+EXISTS\s+)?" + Name + @"\s*;?$", RegexOptions.IgnoreCase);
        private static readonly Regex ExecProcedure = new Regex(@"^EXEC(?:UTE)?\s+" + Name + @"\s*;?$", RegexOptions.IgnoreCase);
        private static readonly Regex CastColumn = new Regex(@"\bCAST\s*\((?<value>(?:[^()]|\([^()]*\))*?)\s+AS\s+(?<type>\w+)(?:\s*\([^()]*\))?\s*\)\s+AS\s+\[?(?<name>\w+)\]?", RegexOptions.IgnoreCase);
        private static readonly Regex Parameter = new Regex(@"^\s*(?<name>@\w+)\s+\w+(?:\s*\([^)]*\))?(?:\s*=\s*(?<default>N?'(?:[^']|'')*'|[^\s,]+))?(?:\s+(?:OUT|OUTPUT|READONLY))?\s*$", RegexOptions.IgnoreCase);
        private readonly SqliteConnection _db;
        private bool _inTransaction;

        public Session(string folder, string database)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = Path.Combine(folder, database + ".db");
            builder.Pooling = false;
            _db = new SqliteConnection(builder.ToString());
            _db.Open();
            Run("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=10000; CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY COLLATE NOCASE, parameters TEXT NOT NULL, body TEXT NOT NULL);", null);
        }

        public void Dispose()
        {
            _db.Dispose();
        }

        public void Begin()
        {
            Run("BEGIN", null);
            _inTransaction = true;
        }

        public void End(bool commit)
        {
            if (_inTransaction) Run(commit ? "COMMIT" : "ROLLBACK", null);
            _inTransaction = false;
        }

        public List<ResultSet> Batch(string sql)
        {
            sql = Regex.Replace(sql, @"\bSET\s+NOCOUNT\s+(ON|OFF)\s*;?", string.Empty, RegexOptions.IgnoreCase).Trim();
            sql = Regex.Replace(sql, @"^(\s*--[^\n]*(\n|$))+", string.Empty).Trim();
            Match m = CreateProcedure.Match(sql);
            if (m.Success)
            {
                string rest = m.Groups["rest"].Value;
                int depth = 0, at = -1;
                for (int i = 0; i < rest.Length - 1 && at < 0; i++)
                {
                    if (rest[i] == '(') depth++;
                    else if (rest[i] == ')') depth--;
                    else if (depth == 0 && Regex.IsMatch(rest.Substring(i), @"^\bAS\b", RegexOptions.IgnoreCase) && (i == 0 || !char.IsLetterOrDigit(rest[i - 1]))) at = i;
                }
                if (at < 0) throw new SqlError(156, "Incorrect syntax near the keyword 'PROCEDURE'.");
                string parameters = rest.Substring(0, at).Trim();
                if (parameters.StartsWith("(") && parameters.EndsWith(")")) parameters = parameters.Substring(1, parameters.Length - 2);
                Parameters(parameters);
                string body = rest.Substring(at + 2).Trim();
                Match block = Regex.Match(body, @"^BEGIN\b(?<body>.*)\bEND\s*;?$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (block.Success) body = block.Groups["body"].Value.Trim();
                string name = m.Groups["name"].Value;
                if (!m.Groups["alter"].Success && Procedure(name) != null) throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
                Run("INSERT OR REPLACE INTO __procedures (name, parameters, body) VALUES (@name, @parameters, @body)",
                    new Dictionary<string, object> { { "@name", name }, { "@parameters", parameters }, { "@body", body } });
                return new List<ResultSet>();
            }
            m = DropProcedure.Match(sql);
            if (m.Success)
            {
                string name = m.Groups["name"].Value;
                if (Procedure(name) == null && !m.Groups["exists"].Success) throw new SqlError(3701, "Cannot drop the procedure '" + name + "', because it does not exist or you do not have permission.");
                Run("DELETE FROM __procedures WHERE name = @name", new Dictionary<string, object> { { "@name", name } });
                return new List<ResultSet>();
            }
            m = ExecProcedure.Match(sql);
            if (m.Success) return Call(m.Groups["name"].Value, new Dictionary<string, object>());
            return Run(sql, null);
        }

        /// <summary>Runs a kept procedure with its arguments by name; missing ones take their default.</summary>
        public List<ResultSet> Call(string name, Dictionary<string, object> args)
        {
            string[] procedure = Procedure(name);
            if (procedure == null) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            Dictionary<string, string> declared = Parameters(procedure[0]);
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args.Keys)
            {
                if (!declared.ContainsKey(arg)) throw new SqlError(8145, arg + " is not a parameter for procedure " + name + ".");
            }
            foreach (KeyValuePair<string, string> parameter in declared)
            {
                object value;
                if (args.TryGetValue(parameter.Key, out value)) values[parameter.Key] = value;
                else if (parameter.Value != null) values[parameter.Key] = Literal(parameter.Value);
                else throw new SqlError(201, "Procedure or function '" + name + "' expects parameter '" + parameter.Key + "', which was not supplied.");
            }
            return Run(procedure[1], values);
        }

        private string[] Procedure(string name)
        {
            List<ResultSet> found = Run("SELECT parameters, body FROM __procedures WHERE name = @name", new Dictionary<string, object> { { "@name", name } });
            return found[0].Rows.Count == 0 ? null : new[] { (string)found[0].Rows[0][0], (string)found[0].Rows[0][1] };
        }

        /// <summary>Declared parameters by name, each with its default literal or null.</summary>
        private static Dictionary<string, string> Parameters(string text)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (text.Trim() == string.Empty) return parameters;
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length && text[i] == '(') depth++;
                else if (i < text.Length && text[i] == ')') depth--;
                else if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    Match m = Parameter.Match(text.Substring(start, i - start));
                    if (!m.Success) throw new SqlError(102, "Incorrect syntax near '" + text.Substring(start, i - start).Trim() + "'.");
                    parameters[m.Groups["name"].Value] = m.Groups["default"].Success ? m.Groups["default"].Value : null;
                    start = i + 1;
                }
            }
            return parameters;
        }

        private static object Literal(string text)
        {
            if (text.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
            Match quoted = Regex.Match(text, @"^N?'(?<s>.*)'$", RegexOptions.Singleline);
            if (quoted.Success) return quoted.Groups["s"].Value.Replace("''", "'");
            long whole;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole)) return whole;
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        public List<ResultSet> Run(string sql, Dictionary<string, object> parameters)
        {
            List<ResultSet> results = new List<ResultSet>();
            try
            {
                using (SqliteCommand cmd = _db.CreateCommand())
                {
                    // SQLite keeps no type for a cast column, and a cast to DATETIME would keep only a
                    // date's leading number, so that cast runs as TEXT.
                    Dictionary<string, string> casts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    cmd.CommandText = CastColumn.Replace(sql, m =>
                    {
                        casts[m.Groups["name"].Value] = m.Groups["type"].Value;
                        return m.Groups["type"].Value.Equals("DATETIME", StringComparison.OrdinalIgnoreCase) ? "CAST(" + m.Groups["value"].Value + " AS TEXT) AS [" + m.Groups["name"].Value + "]" : m.Value;
                    });
                    if (parameters != null)
                    {
                        foreach (KeyValuePair<string, object> parameter in parameters)
                        {
                            object value = parameter.Value ?? DBNull.Value;
                            if (value is DateTime) value = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                            if (value is bool) value = (bool)value ? 1L : 0L;
                            cmd.Parameters.AddWithValue(parameter.Key, value);
                        }
                    }
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0) results.Add(Read(reader, casts));
                        } while (reader.NextResult());
                    }
                }
            }
            catch (SqliteException e)
            {
                // Every SQLite failure comes back as error 50000 with SQLite's own text, unlike
                // SQL Server, which reports a specific number such as 208 for an unknown object or
                // 2627 for a duplicate key.
                throw new SqlError(50000, e.Message);
            }
            return results;
        }

        private static ResultSet Read(SqliteDataReader reader, Dictionary<string, string> casts)
        {
            ResultSet rs = new ResultSet();
            int n = reader.FieldCount;
            rs.Names = new string[n];
            string[] declared = new string[n];
            for (int i = 0; i < n; i++)
            {
                rs.Names[i] = reader.GetName(i);
            }
            bool first = true;
            while (reader.Read())
            {
                if (first)
                {
                    for (int i = 0; i < n; i++) declared[i] = reader.GetDataTypeName(i);
                    first = false;
                }
                object[] row = new object[n];
                reader.GetValues(row);
                rs.Rows.Add(row);
            }
            rs.Kinds = new Kind[n];
            for (int i = 0; i < n; i++)
            {
                string cast;
                rs.Kinds[i] = KindOf(casts.TryGetValue(rs.Names[i], out cast) ? cast : declared[i], rs.Rows.Select(r => r[i]).Where(v => !(v is DBNull)));
            }
            return rs;
        }

        private static Kind KindOf(string declared, IEnumerable<object> values)
        {
            string t = (declared ?? string.Empty).ToUpperInvariant();
            if (t.Contains("INT"))
                return values.Any(v => { long l = Convert.ToInt64(v, CultureInfo.InvariantCulture); return l < int.MinValue || l > int.MaxValue; }) ? Kind.BigInt : Kind.Int;
            if (t.Contains("BIT") || t.Contains("BOOL")) return Kind.Bit;
            if (new[] { "REAL", "FLOA", "DOUB", "DEC", "NUM", "MONEY" }.Any(t.Contains)) return Kind.Float;
            if (t.Contains("DATE") || t.Contains("TIME")) return Kind.DateTime;
            if (t.Contains("CHAR") || t.Contains("TEXT") || t.Contains("CLOB")) return Kind.String;
            object value = values.FirstOrDefault();
            if (value is long) return KindOf("INT", values);
            if (value is double) return Kind.Float;
            return Kind.String;
        }
    }

    /// <summary>One client's TDS conversation.</summary>
    internal sealed class Connection
    {
        private const int PacketSize = 4096;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly string _folder, _user, _password;
        private Session _session;
        private byte _packetId;
        private long _transaction;

        public Connection(TcpClient client, string folder, string user, string password)
        {
            _client = client;
            _stream = client.GetStream();
            _folder = folder;
            _user = user;
            _password = password;
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] payload;
                while (ReadMessage(out type, out status, out payload))
                {
                    // A pooled connection that is used again comes with the reset flag.
                    if ((status & 0x08) != 0 && _session != null) _session.End(false);
                    switch (type)
                    {
                        case 0x12: Prelogin(); break;
                        case 0x10: if (!Login(payload)) return; break;
                        case 0x01: SqlBatch(payload); break;
                        case 0x03: Rpc(payload); break;
                        case 0x0E: TransactionManager(payload); break;
                        // An attention is only acknowledged and cancels nothing, since a request
                        // here has already run to its end before the next message is read, unlike
                        // SQL Server, which stops the running request.
                        case 0x06: Send(Done(0xFD, 0x20, 0)); break;
                        default: return;
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (_session != null) _session.Dispose();
                _client.Close();
            }
        }

        private bool ReadMessage(out byte type, out byte status, out byte[] payload)
        {
            MemoryStream message = new MemoryStream();
            type = status = 0;
            byte[] header = new byte[8];
            for (bool first = true; ; first = false)
            {
                if (!ReadFully(header)) { payload = null; return false; }
                if (first) { type = header[0]; status = header[1]; }
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(body)) { payload = null; return false; }
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) break;
            }
            payload = message.ToArray();
            return true;
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0; read < buffer.Length;)
            {
                int n = _stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        private void Send(byte[] tokens)
        {
            int offset = 0;
            do
            {
                int length = Math.Min(PacketSize - 8, tokens.Length - offset);
                bool last = offset + length == tokens.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[5] = 0x34;
                packet[6] = ++_packetId;
                Array.Copy(tokens, offset, packet, 8, length);
                _stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < tokens.Length);
        }

        private void Prelogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            MemoryStream m = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                m.Write(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length }, 0, 5);
                offset += options[i].Length;
            }
            m.WriteByte(0xFF);
            foreach (byte[] option in options) m.Write(option, 0, option.Length);
            Send(m.ToArray());
        }

        private bool Login(byte[] p)
        {
            Func<int, string> text = at => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
            string user = text(40);
            byte[] password = new byte[BitConverter.ToUInt16(p, 46) * 2];
            for (int i = 0; i < password.Length; i++)
            {
                int b = p[BitConverter.ToUInt16(p, 44) + i] ^ 0xA5;
                password[i] = (byte)((b >> 4) | ((b & 0x0F) << 4));
            }
            string database = text(68);
            if (database == string.Empty) database = "master";
            string error = null;
            if ((p[25] & 0x80) != 0) error = "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.";
            else if (user != _user || Encoding.Unicode.GetString(password) != _password) error = "Login failed for user '" + user + "'.";
            if (error != null)
            {
                Send(Concat(Error(18456, 14, error), Done(0xFD, 0x02, 0)));
                return false;
            }
            // Any database name is accepted, and the SQLite file is created when it is missing,
            // unlike SQL Server, which refuses the login with error 4060 when the database does
            // not exist.
            _session = new Session(_folder, database);
            uint version = BitConverter.ToUInt32(p, 4);
            TokenWriter t = new TokenWriter();
            t.EnvChange(1, BVarChar(database), BVarChar("master"));
            t.EnvChange(7, new byte[] { 5, 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[] { 0 });
            t.EnvChange(4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
            TokenWriter ack = new TokenWriter();
            ack.Write((byte)1);
            ack.Write(new[] { (byte)(version >> 24), (byte)(version >> 16), (byte)(version >> 8), (byte)version });
            ack.Write(BVarChar("Microsoft SQL Server"));
            ack.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            t.Token(0xAD, ack.ToArray());
            Send(Concat(t.ToArray(), Done(0xFD, 0, 0)));
            return true;
        }

        private static int SkipHeaders(byte[] p)
        {
            return BitConverter.ToInt32(p, 0);
        }

        private void SqlBatch(byte[] p)
        {
            int start = SkipHeaders(p);
            string sql = Encoding.Unicode.GetString(p, start, p.Length - start);
            try
            {
                // Statements that return no rows add no counted DONE token, so ExecuteNonQuery
                // gets -1 here, unlike SQL Server, which reports the number of rows affected.
                Send(Concat(Results(_session.Batch(sql), 0xFD), Done(0xFD, 0, 0)));
            }
            catch (SqlError e)
            {
                Send(Concat(Error(e.Number, 16, e.Message), Done(0xFD, 0x02, 0)));
            }
        }

        private void Rpc(byte[] p)
        {
            int i = SkipHeaders(p);
            try
            {
                int nameLength = BitConverter.ToUInt16(p, i);
                i += 2;
                // By ID only sp_executesql (10) is taken: a statement with its parameters, as SqlClient
                // sends a parameterized text command.
                bool byId = nameLength == 0xFFFF;
                if (byId && BitConverter.ToUInt16(p, i) != 10) throw new SqlError(2812, "Calls of system procedures by ID other than sp_executesql are not supported here.");
                string name = byId ? null : Encoding.Unicode.GetString(p, i, nameLength * 2);
                i += (byId ? 2 : nameLength * 2) + 2;
                Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                List<object> unnamed = new List<object>();
                while (i < p.Length && p[i] != 0xFF && p[i] != 0x80)
                {
                    string parameter = Encoding.Unicode.GetString(p, i + 1, p[i] * 2);
                    // The parameter's status byte, which holds the by-reference (OUTPUT) flag, is
                    // skipped, so output parameters never get a value back, unlike SQL Server,
                    // which returns them in RETURNVALUE tokens.
                    i += 1 + p[i] * 2 + 1;
                    if (parameter == string.Empty) unnamed.Add(Value(p, ref i));
                    else args[parameter] = Value(p, ref i);
                }
                List<ResultSet> results = name == null ? _session.Run((string)unnamed[0], args) : _session.Call(name, args);
                // The return status token always carries 0, unlike SQL Server, which sends the
                // value the procedure returned.
                Send(Concat(Results(results, 0xFF), new byte[] { 0x79, 0, 0, 0, 0 }, Done(0xFE, 0, 0)));
            }
            catch (SqlError e)
            {
                Send(Concat(Error(e.Number, 16, e.Message), Done(0xFE, 0x02, 0)));
            }
        }

        private void TransactionManager(byte[] p)
        {
            int request = BitConverter.ToUInt16(p, SkipHeaders(p));
            byte[] descriptor = new byte[9];
            descriptor[0] = 8;
            TokenWriter t = new TokenWriter();
            try
            {
                switch (request)
                {
                    case 5:
                        _session.Begin();
                        BitConverter.GetBytes(++_transaction).CopyTo(descriptor, 1);
                        t.EnvChange(8, descriptor, new byte[] { 0 });
                        break;
                    case 7:
                    case 8:
                        _session.End(request == 7);
                        BitConverter.GetBytes(_transaction).CopyTo(descriptor, 1);
                        t.EnvChange((byte)(request == 7 ? 9 : 10), new byte[] { 0 }, descriptor);
                        break;
                    default:
                        throw new SqlError(50000, "Transaction request " + request + " is not supported here.");
                }
                Send(Concat(t.ToArray(), Done(0xFD, 0, 0)));
            }
            catch (SqlError e)
            {
                Send(Concat(Error(e.Number, 16, e.Message), Done(0xFD, 0x02, 0)));
            }
        }

        /// <summary>Reads one RPC parameter's TYPE_INFO and value.</summary>
        private static object Value(byte[] p, ref int i)
        {
            byte type = p[i++];
            int length;
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: case 0x32: length = 1; break;
                case 0x34: length = 2; break;
                case 0x38: case 0x3B: length = 4; break;
                case 0x7F: case 0x3E: case 0x3D: length = 8; break;
                case 0x26: case 0x68: case 0x6D: case 0x6F:
                    length = p[i + 1];
                    i += 2;
                    break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                    bool unicode = type == 0xE7 || type == 0xEF;
                    int max = BitConverter.ToUInt16(p, i);
                    i += 2 + 5;
                    byte[] bytes;
                    if (max == 0xFFFF)
                    {
                        ulong total = BitConverter.ToUInt64(p, i);
                        i += 8;
                        if (total == ulong.MaxValue) return null;
                        MemoryStream m = new MemoryStream();
                        for (int chunk; (chunk = BitConverter.ToInt32(p, i)) != 0; i += 4 + chunk) m.Write(p, i + 4, chunk);
                        i += 4;
                        bytes = m.ToArray();
                    }
                    else
                    {
                        int size = BitConverter.ToUInt16(p, i);
                        i += 2;
                        if (size == 0xFFFF) return null;
                        bytes = new byte[size];
                        Array.Copy(p, i, bytes, 0, size);
                        i += size;
                    }
                    // The five collation bytes skipped above are ignored, so non-Unicode text is
                    // always read as Latin-1, unlike SQL Server, which uses the code page of the
                    // parameter's collation.
                    return unicode ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                default:
                    throw new SqlError(50000, "Parameter type 0x" + type.ToString("X2") + " is not supported here.");
            }
            if (length == 0) return null;
            int at = i;
            i += length;
            switch (type)
            {
                case 0x32: case 0x68: return p[at] != 0;
                case 0x3B: return (double)BitConverter.ToSingle(p, at);
                case 0x3E: return BitConverter.ToDouble(p, at);
                case 0x6D: return length == 4 ? BitConverter.ToSingle(p, at) : BitConverter.ToDouble(p, at);
                case 0x3D: case 0x6F:
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(p, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(p, at + 4) * 10 / 3.0));
                default:
                    return length == 1 ? p[at] : length == 2 ? BitConverter.ToInt16(p, at) : length == 4 ? BitConverter.ToInt32(p, at) : BitConverter.ToInt64(p, at);
            }
        }

        /// <summary>Each result set as COLMETADATA, its ROWs and a DONE (or DONEINPROC) with its count.</summary>
        private static byte[] Results(List<ResultSet> results, byte done)
        {
            TokenWriter t = new TokenWriter();
            foreach (ResultSet rs in results)
            {
                t.Write((byte)0x81);
                t.Write((ushort)rs.Names.Length);
                for (int c = 0; c < rs.Names.Length; c++)
                {
                    t.Write(0u);
                    t.Write((ushort)0x0001);
                    // Column types are narrowed to int, bigint, bit, float, datetime and
                    // nvarchar(max). DECIMAL, NUMERIC and MONEY columns go out as float, and every
                    // string column is described as nvarchar(max) whatever its declared length,
                    // unlike SQL Server, which sends each column's own type, size and precision.
                    switch (rs.Kinds[c])
                    {
                        case Kind.Int: t.Write(new byte[] { 0x26, 4 }); break;
                        case Kind.BigInt: t.Write(new byte[] { 0x26, 8 }); break;
                        case Kind.Bit: t.Write(new byte[] { 0x68, 1 }); break;
                        case Kind.Float: t.Write(new byte[] { 0x6D, 8 }); break;
                        case Kind.DateTime: t.Write(new byte[] { 0x6F, 8 }); break;
                        default: t.Write(new byte[] { 0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
                    }
                    t.Write(BVarChar(rs.Names[c]));
                }
                foreach (object[] row in rs.Rows)
                {
                    t.Write((byte)0xD1);
                    for (int c = 0; c < row.Length; c++) WriteValue(t, rs.Kinds[c], row[c]);
                }
                t.Write(Done(done, 0x11, rs.Rows.Count));
            }
            return t.ToArray();
        }

        private static void WriteValue(TokenWriter t, Kind kind, object value)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            if (value is DBNull)
            {
                if (kind == Kind.String) t.Write(ulong.MaxValue);
                else t.Write((byte)0);
                return;
            }
            switch (kind)
            {
                case Kind.Int:
                    t.Write((byte)4);
                    t.Write(Convert.ToInt32(value, invariant));
                    break;
                case Kind.BigInt:
                    t.Write((byte)8);
                    t.Write(Convert.ToInt64(value, invariant));
                    break;
                case Kind.Bit:
                    t.Write((byte)1);
                    t.Write((byte)(value is string ? (bool.Parse((string)value) ? 1 : 0) : (Convert.ToInt64(value, invariant) != 0 ? 1 : 0)));
                    break;
                case Kind.Float:
                    t.Write((byte)8);
                    t.Write(Convert.ToDouble(value, invariant));
                    break;
                case Kind.DateTime:
                    DateTime d = DateTime.Parse(Convert.ToString(value, invariant), invariant);
                    t.Write((byte)8);
                    t.Write((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays);
                    t.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 3 / 10));
                    break;
                default:
                    byte[] bytes = Encoding.Unicode.GetBytes(value is byte[] ? Convert.ToBase64String((byte[])value) : Convert.ToString(value, invariant));
                    t.Write((ulong)bytes.Length);
                    if (bytes.Length > 0)
                    {
                        t.Write(bytes.Length);
                        t.Write(bytes);
                    }
                    t.Write(0);
                    break;
            }
        }

        private static byte[] Done(byte token, ushort status, long count)
        {
            TokenWriter t = new TokenWriter();
            t.Write(token);
            t.Write(status);
            t.Write((ushort)0);
            t.Write(count);
            return t.ToArray();
        }

        private static byte[] Error(int number, byte severity, string message)
        {
            TokenWriter body = new TokenWriter();
            body.Write(number);
            body.Write((byte)1);
            body.Write(severity);
            body.Write((ushort)message.Length);
            body.Write(Encoding.Unicode.GetBytes(message));
            body.Write(BVarChar("standin"));
            // The procedure name is always empty and the line number always 1, unlike SQL Server,
            // which names the procedure and gives the line where the error was raised.
            body.Write(BVarChar(string.Empty));
            body.Write(1);
            TokenWriter t = new TokenWriter();
            t.Token(0xAA, body.ToArray());
            return t.ToArray();
        }

        private static byte[] BVarChar(string s)
        {
            return Concat(new[] { (byte)s.Length }, Encoding.Unicode.GetBytes(s));
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(x => x).ToArray();
        }
    }

    internal class TokenWriter : BinaryWriter
    {
        public TokenWriter() : base(new MemoryStream())
        {
        }

        /// <summary>A token with a two-byte length.</summary>
        public void Token(byte type, byte[] body)
        {
            Write(type);
            Write((ushort)body.Length);
            Write(body);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Token(0xE3, new[] { type }.Concat(newValue).Concat(oldValue).ToArray());
        }

        public byte[] ToArray()
        {
            Flush();
            return ((MemoryStream)BaseStream).ToArray();
        }
    }
}
