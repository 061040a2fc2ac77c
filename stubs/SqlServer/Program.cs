// Stand-in for Microsoft SQL Server, for runs and tests on this machine.
// It speaks the part of TDS that System.Data.SqlClient uses (PRELOGIN, LOGIN7, SQL batches)
// on 127.0.0.1 and runs each batch on SQLite (Mono.Data.Sqlite), after translating the T-SQL
// forms that CyriLix and its Database.sql send. Stored procedures are kept in sys_procedures.
// Usage: mono SqlServer.exe <port> <SQLite database file> [script.sql ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    // one result of a batch: a row set (Names set) or a count of rows affected
    class Result
    {
        public string[] Names, Types;
        public List<object[]> Rows = new List<object[]>();
        public long Count = -1;
    }

    class Program
    {
        static SqliteConnection db;
        static readonly object dbLock = new object();
        static readonly string[] Starts = { "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BEGIN", "END", "CREATE", "ALTER", "DROP", "EXEC", "EXECUTE", "SP_RENAME" };
        /// <summary>
        /// GETDATE() and CONVERT(..., GETDATE(), 121) both become this expression, so the stub
        /// gives the local time as text. SQL Server's GETDATE() gives a datetime value.
        /// </summary>
        const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        static void Main(string[] args)
        {
            db = new SqliteConnection("Data Source=" + args[1]);
            db.Open();
            Sqlite("CREATE TABLE IF NOT EXISTS sys_procedures(name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT)").ExecuteNonQuery();
            for (int i = 2; i < args.Length; i++)
                foreach (string batch in Regex.Split(File.ReadAllText(args[i]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    if (batch.Trim() != "")
                        try { RunBatch(batch, new List<Result>()); }
                        catch (Exception ex) { Console.WriteLine("Error: " + ex.Message); }

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static SqliteCommand Sqlite(string sql)
        {
            return new SqliteCommand(sql, db);
        }

        // runs a batch and prints it; on an error the results so far stay in results
        static void RunBatch(string sql, List<Result> results)
        {
            // One lock serves every connection, so batches from different clients run one after
            // another here, whereas SQL Server runs sessions side by side.
            lock (dbLock)
            {
                Console.WriteLine(sql.Trim());
                Execute(sql, results);
            }
        }

        static void Execute(string sql, List<Result> results)
        {
            List<string> parts = Split(sql);
            for (int i = 0; i < parts.Count; )
                Run(parts, ref i, true, results);
        }

        // splits a batch into statements: at ';' and at the words that start one, outside (), strings and CASE
        static List<string> Split(string sql)
        {
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            string first = null, second = null;
            int depth = 0, cases = 0, words = 0;
            for (int i = 0; i < sql.Length; )
            {
                char c = sql[i];
                int end = i + 1;
                bool proc = words > 1 && (first == "CREATE" || first == "ALTER") && second.StartsWith("PROC");
                if (c == '\'')
                {
                    end = sql.IndexOf('\'', i + 1);
                    while (end >= 0 && end + 1 < sql.Length && sql[end + 1] == '\'')
                        end = sql.IndexOf('\'', end + 2);
                    end = end < 0 ? sql.Length : end + 1;
                }
                else if (c == '[')
                    end = Math.Max(sql.IndexOf(']', i) + 1, i + 1);
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    end = sql.IndexOf('\n', i);
                    i = end < 0 ? sql.Length : end;
                    continue;
                }
                else if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                else if (c == ';' && depth == 0 && !proc)
                {
                    Flush(parts, part);
                    words = 0;
                    i++;
                    continue;
                }
                else if (char.IsLetter(c) || c == '_' || c == '@')
                {
                    while (end < sql.Length && (char.IsLetterOrDigit(sql[end]) || sql[end] == '_' || sql[end] == '@'))
                        end++;
                    string word = sql.Substring(i, end - i).ToUpper();
                    if (depth == 0 && word == "CASE")
                        cases++;
                    else if (depth == 0 && word == "END" && cases > 0)
                        cases--;
                    else if (depth == 0 && cases == 0 && !proc && Starts.Contains(word) && !(words > 0 && first == "ALTER" && (word == "ALTER" || word == "DROP")))
                    {
                        Flush(parts, part);
                        words = 0;
                    }
                    if (++words == 1)
                        first = word;
                    else if (words == 2)
                        second = word;
                }
                part.Append(sql, i, end - i);
                i = end;
            }
            Flush(parts, part);
            return parts;
        }

        static void Flush(List<string> parts, StringBuilder part)
        {
            if (part.ToString().Trim() != "")
                parts.Add(part.ToString().Trim());
            part.Clear();
        }

        static string FirstWord(string sql)
        {
            return Regex.Match(sql, @"^\s*([\w@]*)").Groups[1].Value.ToUpper();
        }

        // runs (or with exec false, passes over) the statement at parts[i], with IF ... ELSE and BEGIN ... END
        static void Run(List<string> parts, ref int i, bool exec, List<Result> results)
        {
            string part = parts[i++];
            string word = FirstWord(part);
            if (word == "IF")
            {
                bool cond = exec && Convert.ToInt64(Sqlite("SELECT CASE WHEN " + Translate(part.Substring(2)) + " THEN 1 ELSE 0 END").ExecuteScalar()) == 1;
                if (i < parts.Count)
                    Run(parts, ref i, cond, results);
                if (i < parts.Count && FirstWord(parts[i]) == "ELSE")
                {
                    i++;
                    Run(parts, ref i, exec && !cond, results);
                }
            }
            else if (word == "BEGIN")
            {
                while (i < parts.Count && FirstWord(parts[i]) != "END")
                    Run(parts, ref i, exec, results);
                i++;
            }
            else if (exec)
                Statement(part, results);
        }

        // the T-SQL forms inside a statement, in SQLite's words
        static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bN'", "'");
            sql = Regex.Replace(sql, @"\bCONVERT\s*\(\s*N?VARCHAR\s*(\(\s*\d+\s*\))?\s*,\s*GETDATE\s*\(\s*\)\s*,\s*121\s*\)", Now, Options);
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", Now, Options);
            // SQLite's CAST turns text that is not a number into 0, or into its leading digits,
            // where SQL Server's CONVERT to INT raises a conversion error.
            sql = Regex.Replace(sql, @"\bCONVERT\s*\(\s*INT\s*,\s*([^()]+?)\s*\)", "CAST($1 AS INTEGER)", Options);
            sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", Options);
            // OBJECT_ID('name') becomes the quoted name itself, so it is never NULL here, even for
            // an object that does not exist. SQL Server returns a number, or NULL when there is no
            // such object.
            sql = Regex.Replace(sql, @"\bOBJECT_ID\s*\(\s*('[^']*')\s*\)", "$1", Options);
            sql = Regex.Replace(sql, @"\bsys\.Tables\b", "(SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name <> 'sys_procedures')", Options);
            sql = Regex.Replace(sql, @"\bsys\.Columns\b", "(SELECT c.name AS name, t.name AS object_id FROM sqlite_master t, pragma_table_info(t.name) c WHERE t.type = 'table')", Options);
            sql = Regex.Replace(sql, @"\bsys\.Indexes\b", "(SELECT name, tbl_name AS object_id FROM sqlite_master WHERE type = 'index')", Options);
            sql = Regex.Replace(sql, @"\bsys\.Procedures\b", "sys_procedures", Options);
            sql = Regex.Replace(sql, @"\bINT(EGER)?\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+PRIMARY\s+KEY)?", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
            Match top = Regex.Match(sql, @"^(\s*SELECT\s+)TOP\s*\(?\s*(\d+)\s*\)?", Options);
            if (top.Success)
                sql = top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
            return sql;
        }

        static void Statement(string sql, List<Result> results)
        {
            Match m;
            string word = FirstWord(sql);
            if ((m = Regex.Match(sql, @"^\s*(CREATE|ALTER)\s+PROC(EDURE)?\s+\[?(\w+)\]?(.*?)\bAS\b(.*)$", Options)).Success)
            {
                bool exists = Convert.ToInt64(Sqlite("SELECT COUNT(*) FROM sys_procedures WHERE name = '" + m.Groups[3].Value + "'").ExecuteScalar()) > 0;
                if (exists == (m.Groups[1].Value.ToUpper() == "CREATE"))
                    throw new Exception(exists ? "There is already an object named '" + m.Groups[3].Value + "' in the database." : "Cannot find the object '" + m.Groups[3].Value + "'.");
                SqliteCommand command = Sqlite("INSERT OR REPLACE INTO sys_procedures(name, params, body) VALUES(@name, @params, @body)");
                command.Parameters.AddWithValue("@name", m.Groups[3].Value);
                command.Parameters.AddWithValue("@params", string.Join(",", Regex.Matches(m.Groups[4].Value, @"@\w+").Cast<Match>().Select(p => p.Value.ToLower())));
                command.Parameters.AddWithValue("@body", m.Groups[5].Value);
                command.ExecuteNonQuery();
                return;
            }
            if ((m = Regex.Match(sql, @"^\s*DROP\s+PROC(EDURE)?\s+\[?(\w+)\]?\s*$", Options)).Success)
                sql = "DELETE FROM sys_procedures WHERE name = '" + m.Groups[2].Value + "'";
            else if ((m = Regex.Match(sql, @"^\s*SP_RENAME\s+N?'([^']*)'\s*,\s*N?'([^']*)'\s*(,\s*N?'(\w+)')?\s*$", Options)).Success)
            {
                string name = m.Groups[1].Value;
                int dot = name.LastIndexOf('.');
                sql = m.Groups[4].Value.ToUpper() == "COLUMN"
                    ? "ALTER TABLE " + name.Substring(0, dot) + " RENAME COLUMN " + name.Substring(dot + 1) + " TO " + m.Groups[2].Value
                    : "ALTER TABLE " + name + " RENAME TO " + m.Groups[2].Value;
            }
            else if ((m = Regex.Match(sql, @"^\s*ALTER\s+TABLE\s+(\S+)\s+ALTER\s+COLUMN\s+\[?(\w+)\]?\s+(.*)$", Options)).Success)
                sql = AlterColumn(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
            else if ((m = Regex.Match(sql, @"^\s*ALTER\s+TABLE\s+(\S+)\s+ADD\s+(?!COLUMN\b)", Options)).Success)
                sql = "ALTER TABLE " + m.Groups[1].Value + " ADD COLUMN " + sql.Substring(m.Length);
            else if ((m = Regex.Match(sql, @"^\s*DROP\s+INDEX\s+\S+\.(\w+)\s*$", Options)).Success)
                sql = "DROP INDEX " + m.Groups[1].Value;
            else if ((m = Regex.Match(sql, @"^\s*ALTER\s+INDEX\s+(\w+)\s+ON\s+(\S+)\s+REBUILD\s*$", Options)).Success)
                sql = "REINDEX " + (m.Groups[1].Value.ToUpper() == "ALL" ? m.Groups[2].Value : m.Groups[1].Value);
            else if (word == "EXEC" || word == "EXECUTE" || !Starts.Contains(word))
            {
                Call(Regex.Replace(sql, @"^\s*EXEC(UTE)?\s+", "", Options), results);
                return;
            }
            Query(Translate(sql), word, results);
        }

        // a stored procedure called by name with its arguments: the arguments take the parameters' places in its body
        static void Call(string sql, List<Result> results)
        {
            Match m = Regex.Match(sql, @"^\s*\[?(\w+)\]?\s*(.*)$", Options);
            string[] procedure = null;
            using (SqliteDataReader reader = Sqlite("SELECT params, body FROM sys_procedures WHERE name = '" + m.Groups[1].Value + "'").ExecuteReader())
                if (reader.Read())
                    procedure = new[] { reader.GetString(0), reader.GetString(1) };
            if (procedure == null)
                throw new Exception("Could not find stored procedure '" + m.Groups[1].Value + "'.");
            List<string> values = Split(m.Groups[2].Value, ',');
            string[] names = procedure[0].Split(',');
            Dictionary<string, string> arguments = new Dictionary<string, string>();
            // Arguments are matched to parameters by position only and pasted into the body as
            // text. A missing argument becomes NULL, where SQL Server reports a parameter that was
            // not supplied unless it has a default. Named arguments such as @Name = 'b' are not
            // matched by name.
            for (int i = 0; i < names.Length; i++)
                arguments[names[i]] = i < values.Count && values[i] != "" ? values[i] : "NULL";
            Execute(Regex.Replace(procedure[1], @"@\w+", p => arguments.ContainsKey(p.Value.ToLower()) ? arguments[p.Value.ToLower()] : p.Value), results);
        }

        // splits at a separator outside strings and ()
        static List<string> Split(string text, char separator)
        {
            List<string> items = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == separator && depth == 0 && !quoted))
                {
                    items.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (text[i] == '\'')
                    quoted = !quoted;
                else if (!quoted && text[i] == '(')
                    depth++;
                else if (!quoted && text[i] == ')')
                    depth--;
            }
            return items;
        }

        // SQLite changes no column's type: the table is made again with the new type and its rows copied
        static string AlterColumn(string table, string column, string type)
        {
            List<string> columns = new List<string>();
            using (SqliteDataReader reader = Sqlite("PRAGMA table_info(" + table + ")").ExecuteReader())
                while (reader.Read())
                    columns.Add("[" + reader["name"] + "] " + (string.Equals(reader["name"].ToString(), column, StringComparison.OrdinalIgnoreCase) ? type : reader["type"])
                        + (Convert.ToInt64(reader["pk"]) > 0 ? " PRIMARY KEY" : "") + (reader["dflt_value"] is DBNull ? "" : " DEFAULT " + reader["dflt_value"]));
            return "CREATE TABLE sys_rebuild(" + string.Join(", ", columns) + "); INSERT INTO sys_rebuild SELECT * FROM " + table
                + "; DROP TABLE " + table + "; ALTER TABLE sys_rebuild RENAME TO " + table;
        }

        static void Query(string sql, string word, List<Result> results)
        {
            Result result = new Result();
            using (SqliteDataReader reader = Sqlite(sql).ExecuteReader())
            {
                if (reader.FieldCount > 0)
                {
                    result.Names = new string[reader.FieldCount];
                    result.Types = new string[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Names[i] = reader.GetName(i);
                        result.Types[i] = TypeOf(reader.GetDataTypeName(i) ?? "");
                    }
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                        {
                            try { row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i); }
                            catch (FormatException) { row[i] = reader.GetString(i); }
                        }
                        result.Rows.Add(row);
                    }
                    for (int i = 0; i < result.Names.Length; i++)
                        if (result.Types[i] == null)
                            result.Types[i] = TypeOf(result.Rows.Select(r => r[i]).FirstOrDefault(v => v != null));
                    result.Count = result.Rows.Count;
                }
                else if (word == "INSERT" || word == "UPDATE" || word == "DELETE")
                    result.Count = reader.RecordsAffected;
            }
            results.Add(result);
        }

        // the TDS type of a column from its declared type, or from a value where it has none
        static string TypeOf(string declared)
        {
            declared = declared.ToUpper();
            if (declared == "" || declared == "OBJECT")
                return null;
            if (declared.Contains("BIGINT") || declared == "INT64")
                return "BIGINT";
            if (declared.Contains("INT"))
                return "INT";
            if (declared.Contains("BIT") || declared == "BOOLEAN")
                return "BIT";
            if (declared.Contains("DATE") || declared.Contains("TIME"))
                return "DATETIME";
            // DECIMAL, NUMERIC and MONEY columns are reported as FLOAT, so the client reads them
            // as double rather than as the decimal SQL Server would send.
            if (Regex.IsMatch(declared, "DEC|NUM|FLOAT|REAL|DOUBLE|SINGLE|MONEY"))
                return "FLOAT";
            return "NVARCHAR";
        }

        static string TypeOf(object value)
        {
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
                return "INT";
            return value == null ? "NVARCHAR" : TypeOf(value.GetType().Name) ?? "NVARCHAR";
        }

        // ---------------------------------------------------------------- TDS

        static void Serve(TcpClient client)
        {
            int version = 0x74000004;
            byte packetId = 0;
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    byte[] header = new byte[8];
                    while (true)
                    {
                        MemoryStream message = new MemoryStream();
                        do
                        {
                            if (!Read(stream, header, 8))
                                return;
                            byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                            if (!Read(stream, payload, payload.Length))
                                return;
                            message.Write(payload, 0, payload.Length);
                        } while ((header[1] & 1) == 0);
                        byte[] data = message.ToArray();
                        MemoryStream answer = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(answer, Encoding.Unicode);
                        // The client's PRELOGIN options are not read, and the same reply goes back
                        // every time. SQL Server answers from what the client asks for and from
                        // its own settings.
                        if (header[0] == 0x12)
                            writer.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 2, 0, 0 });
                        else if (header[0] == 0x10)
                        {
                            // Only the TDS version is taken from LOGIN7. No user or password is
                            // checked and the database named is ignored, so every login succeeds
                            // on the one SQLite file, where SQL Server checks the login and can
                            // refuse it.
                            version = BitConverter.ToInt32(data, 4);
                            byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
                            writer.Write((byte)0xAD);
                            writer.Write((ushort)(10 + name.Length));
                            writer.Write((byte)1);
                            writer.Write(BitConverter.GetBytes(version).Reverse().ToArray());
                            writer.Write((byte)(name.Length / 2));
                            writer.Write(name);
                            writer.Write(new byte[] { 11, 0, 0, 0 });
                            Done(writer, 0, 0, -1, version);
                        }
                        else if (header[0] == 0x01)
                        {
                            int skip = version >= 0x72000000 ? BitConverter.ToInt32(data, 0) : 0;
                            Batch(writer, Encoding.Unicode.GetString(data, skip, data.Length - skip), version);
                        }
                        else
                            Done(writer, 0, 0, -1, version);
                        Send(stream, answer.ToArray(), ref packetId);
                    }
                }
            }
            catch (IOException) { }
        }

        static bool Read(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                    return false;
            return true;
        }

        static void Send(Stream stream, byte[] data, ref byte packetId)
        {
            // Packets are always cut at 4096 bytes, whatever packet size the client asked for in
            // LOGIN7, whereas SQL Server uses the size agreed at login.
            const int size = 4096 - 8;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += size)
            {
                int length = Math.Min(size, data.Length - offset);
                stream.Write(new byte[] { 0x04, (byte)(offset + size >= data.Length ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 }, 0, 8);
                stream.Write(data, offset, length);
            }
        }

        static void Batch(BinaryWriter writer, string sql, int version)
        {
            List<Result> results = new List<Result>();
            string error = null;
            try { RunBatch(sql, results); }
            catch (Exception ex)
            {
                error = Regex.Replace(ex.Message, @"\s+", " ");
                Console.WriteLine("Error: " + error);
            }
            for (int i = 0; i < results.Count; i++)
            {
                Result result = results[i];
                if (result.Names != null)
                    Rows(writer, result);
                Done(writer, (ushort)(result.Count >= 0 ? 0x10 : 0) | (i + 1 < results.Count || error != null ? 1 : 0), (ushort)(result.Names != null ? 0xC1 : 0), result.Count, version);
            }
            if (error != null)
            {
                writer.Write((byte)0xAA);
                writer.Write((ushort)(4 + 1 + 1 + 2 + error.Length * 2 + 1 + 1 + 4));
                // Every error is sent with the same fixed number, state and class, carrying only
                // the exception's message, whereas SQL Server sends each error's own number and
                // severity.
                writer.Write(50000);
                writer.Write((byte)1);
                writer.Write((byte)16);
                writer.Write((ushort)error.Length);
                writer.Write(Encoding.Unicode.GetBytes(error));
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write(1);
                Done(writer, 2, 0, -1, version);
            }
            else if (results.Count == 0)
                Done(writer, 0, 0, -1, version);
        }

        static void Done(BinaryWriter writer, int status, int command, long count, int version)
        {
            writer.Write((byte)0xFD);
            writer.Write((ushort)status);
            writer.Write((ushort)command);
            if (version >= 0x72000000)
                writer.Write(Math.Max(count, 0));
            else
                writer.Write((int)Math.Max(count, 0));
        }

        // COLMETADATA and a ROW for each row
        static void Rows(BinaryWriter writer, Result result)
        {
            writer.Write((byte)0x81);
            writer.Write((ushort)result.Names.Length);
            for (int i = 0; i < result.Names.Length; i++)
            {
                writer.Write(0);
                writer.Write((ushort)1);
                switch (result.Types[i])
                {
                    case "INT": writer.Write(new byte[] { 0x26, 4 }); break;
                    case "BIGINT": writer.Write(new byte[] { 0x26, 8 }); break;
                    case "BIT": writer.Write(new byte[] { 0x68, 1 }); break;
                    case "DATETIME": writer.Write(new byte[] { 0x6F, 8 }); break;
                    case "FLOAT": writer.Write(new byte[] { 0x6D, 8 }); break;
                    default: writer.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
                }
                writer.Write((byte)result.Names[i].Length);
                writer.Write(Encoding.Unicode.GetBytes(result.Names[i]));
            }
            foreach (object[] row in result.Rows)
            {
                writer.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    object value = row[i];
                    string type = result.Types[i];
                    if (value == null)
                        writer.Write(type == "NVARCHAR" ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                    else if (type == "INT")
                    {
                        writer.Write((byte)4);
                        writer.Write(Convert.ToInt32(value));
                    }
                    else if (type == "BIGINT")
                    {
                        writer.Write((byte)8);
                        writer.Write(Convert.ToInt64(value));
                    }
                    else if (type == "BIT")
                    {
                        writer.Write((byte)1);
                        writer.Write(Convert.ToBoolean(value));
                    }
                    else if (type == "FLOAT")
                    {
                        writer.Write((byte)8);
                        writer.Write(Convert.ToDouble(value));
                    }
                    else if (type == "DATETIME")
                    {
                        TimeSpan time = Convert.ToDateTime(value) - new DateTime(1900, 1, 1);
                        writer.Write((byte)8);
                        writer.Write((int)Math.Floor(time.TotalDays));
                        writer.Write((int)Math.Round((time.TotalDays - Math.Floor(time.TotalDays)) * 86400 * 300));
                    }
                    else
                    {
                        string text = Convert.ToString(value);
                        writer.Write((ushort)(text.Length * 2));
                        writer.Write(Encoding.Unicode.GetBytes(text));
                    }
                }
            }
        }
    }
}
