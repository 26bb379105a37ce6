// Small working replacement for SQL Server, which can't be had here. It listens on 127.0.0.1 only, speaks
// the part of TDS 7.4 that Mono's System.Data.SqlClient needs for the program's calls, and hands the SQL
// on to SQLite through Mono.Data.Sqlite. Arguments: port, database file, schema file (run, split on GO
// lines, when the database file is new).
using System;
using System.Collections.Generic;
using System.Data;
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
    public static class Program
    {
        const RegexOptions Ignore = RegexOptions.IgnoreCase;
        static readonly byte[] Prelogin = { 0, 0, 0x1a, 0, 6, 1, 0, 0x20, 0, 1, 2, 0, 0x21, 0, 1, 3, 0, 0x22, 0, 0, 4, 0, 0x22, 0, 1, 0xff, 0x0f, 0, 7, 0xd0, 0, 0, 2, 0, 0 };

        public static void Main(string[] args)
        {
            string connectionString = "Data Source=" + args[1] + ";Version=3";
            bool isNew = !File.Exists(args[1]);
            using (SqliteConnection db = new SqliteConnection(connectionString))
            {
                db.Open();
                if (isNew)
                    foreach (string batch in Regex.Split(File.ReadAllText(args[2]), @"^\s*GO\s*$", RegexOptions.Multiline | Ignore))
                        if (batch.Trim() != "") new SqliteCommand(Translate(batch), db).ExecuteNonQuery();
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, connectionString)) { IsBackground = true }.Start();
            }
        }

        // A procedure that is one SELECT lives as a view; a batch that is its bare name runs it.
        static string Translate(string sql)
        {
            // Any procedure body becomes a view body, so parameters or any statements other than
            // one SELECT make SQLite fail here, while SQL Server stores and runs them as a real
            // procedure.
            sql = Regex.Replace(sql, @"CREATE\s+PROC(EDURE)?\s+(\S+)\s+AS\b", "CREATE VIEW $2 AS", Ignore);
            Match bare = Regex.Match(sql, @"^\s*(EXEC(UTE)?\s+)?(\[?\w+\]?)\s*;?\s*$", Ignore);
            return bare.Success ? "SELECT * FROM " + bare.Groups[3].Value : sql;
        }

        static void Serve(TcpClient client, string connectionString)
        {
            using (client)
            using (SqliteConnection db = new SqliteConnection(connectionString))
            {
                db.Open();
                NetworkStream stream = client.GetStream();
                int type;
                byte[] message;
                while ((message = Receive(stream, out type)) != null)
                {
                    MemoryStream reply = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(reply);
                    if (type == 0x12) w.Write(Prelogin);
                    else if (type == 0x10) Login(w);
                    else if (type == 0x01) Batch(w, db, message);
                    else if (type == 0x03) Rpc(w, db, message);
                    // A message of any other type, such as an attention, gets a reply packet with
                    // no tokens, whereas SQL Server answers an attention with a DONE token that
                    // marks it acknowledged.
                    Send(stream, reply.ToArray());
                }
            }
        }

        static byte[] Receive(Stream stream, out int type)
        {
            MemoryStream message = new MemoryStream();
            type = 0;
            while (true)
            {
                byte[] header = ReadExactly(stream, 8);
                byte[] body = header == null ? null : ReadExactly(stream, (header[2] << 8 | header[3]) - 8);
                if (body == null) return null;
                type = header[0];
                message.Write(body, 0, body.Length);
                if ((header[1] & 1) != 0) return message.ToArray();
            }
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            try
            {
                for (int read = 0, n; read < count; read += n)
                    if ((n = stream.Read(buffer, read, count - read)) <= 0) return null;
            }
            catch (IOException) { return null; }
            return buffer;
        }

        static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            do
            {
                int count = Math.Min(4088, data.Length - offset);
                byte[] packet = new byte[count + 8];
                packet[0] = 4;
                packet[1] = (byte)(offset + count == data.Length ? 1 : 0);
                packet[2] = (byte)((count + 8) >> 8);
                packet[3] = (byte)(count + 8);
                packet[6] = 1;
                Array.Copy(data, offset, packet, 8, count);
                stream.Write(packet, 0, packet.Length);
                offset += count;
            } while (offset < data.Length);
        }

        static void Login(BinaryWriter w)
        {
            // Every login is accepted without checking the user name or password, and the database
            // named in the login is ignored, unlike SQL Server, which authenticates the login and
            // switches to that database.
            w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0 });
            Token(w, 0xAD, t =>
            {
                t.Write(new byte[] { 1, 0x74, 0, 0, 4 });
                BVarChar(t, "SqlServer stand-in");
                t.Write(new byte[] { 0x0F, 0, 7, 0xD0 });
            });
            Done(w, 0xFD, 0, 0, 0);
        }

        // A SQL batch: ALL_HEADERS, then the text.
        static void Batch(BinaryWriter w, SqliteConnection db, byte[] m)
        {
            int headers = BitConverter.ToInt32(m, 0);
            Execute(w, db, Encoding.Unicode.GetString(m, headers, m.Length - headers), new Dictionary<string, object>(), false);
        }

        // sp_executesql: the SQL, the declarations, then the values bound by name.
        static void Rpc(BinaryWriter w, SqliteConnection db, byte[] m)
        {
            // The procedure id and option flags are skipped unread, so every RPC is run as
            // sp_executesql, whereas SQL Server runs whichever procedure the request names.
            int pos = BitConverter.ToInt32(m, 0) + 6;
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (pos < m.Length)
            {
                string name = Encoding.Unicode.GetString(m, pos + 1, m[pos] * 2);
                pos += 1 + m[pos] * 2 + 1;
                byte type = m[pos++];
                int length;
                object value = DBNull.Value;
                // Only int, nvarchar and varbinary parameters are read; any other type throws
                // NotSupportedException, whereas SQL Server accepts every parameter type.
                if (type == 0x26)
                {
                    length = m[pos + 1];
                    pos += 2;
                    if (length == 4) value = BitConverter.ToInt32(m, pos);
                    if (length == 8) value = BitConverter.ToInt64(m, pos);
                }
                else if (type == 0xE7 || type == 0xA5)
                {
                    pos += type == 0xE7 ? 7 : 2;
                    length = BitConverter.ToUInt16(m, pos);
                    pos += 2;
                    if (length == 0xFFFF) length = 0;
                    else if (type == 0xE7) value = Encoding.Unicode.GetString(m, pos, length);
                    else value = m.Skip(pos).Take(length).ToArray();
                }
                else throw new NotSupportedException("RPC parameter type " + type);
                pos += length;
                parameters.Add(new KeyValuePair<string, object>(name, value));
            }
            Execute(w, db, (string)parameters[0].Value, parameters.Skip(2).ToDictionary(p => p.Key, p => p.Value), true);
        }

        static void Execute(BinaryWriter w, SqliteConnection db, string sql, Dictionary<string, object> parameters, bool rpc)
        {
            bool fmtOnly = Regex.IsMatch(sql, @"SET\s+FMTONLY\s+ON", Ignore);
            bool browse = Regex.IsMatch(sql, @"SET\s+NO_BROWSETABLE\s+ON", Ignore);
            sql = Translate(Regex.Replace(sql, @"SET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\s*;?", "", Ignore));
            List<long> dones = new List<long>();
            byte done = (byte)(rpc ? 0xFF : 0xFD);
            try
            {
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    foreach (KeyValuePair<string, object> p in parameters) command.Parameters.AddWithValue(p.Key, p.Value);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            dones.Add(Results(w, reader, browse, fmtOnly, done));
                        } while (reader.NextResult());
                        if (dones.Count == 0)
                        {
                            string verb = Regex.Match(sql, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
                            int curCmd = Array.IndexOf(new[] { "INSERT", "DELETE", "UPDATE" }, verb);
                            dones.Add(Done(w, done, (ushort)(curCmd < 0 ? 0 : 0x10), (ushort)(curCmd < 0 ? 0 : 0xC3 + curCmd), Math.Max(reader.RecordsAffected, 0)));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure is reported with the same fixed error number and severity, and
                // only the message varies, unlike SQL Server, which reports each error's own
                // number and severity.
                Token(w, 0xAA, t =>
                {
                    t.Write(50000);
                    t.Write(new byte[] { 1, 16 });
                    t.Write((ushort)e.Message.Length);
                    t.Write(Encoding.Unicode.GetBytes(e.Message));
                    BVarChar(t, "SqlServer stand-in");
                    BVarChar(t, "");
                    t.Write(1);
                });
                dones.Add(Done(w, done, 2, 0, 0));
            }
            w.Flush();
            byte[] buffer = ((MemoryStream)w.BaseStream).GetBuffer();
            for (int i = 0; i < dones.Count - (rpc ? 0 : 1); i++) buffer[dones[i]] |= 1;
            if (rpc) Done(w, 0xFE, 0, 0xE0, 0);
        }

        // COLMETADATA, in browse mode TABNAME and COLINFO, the rows (none for FMTONLY), then DONE.
        static long Results(BinaryWriter w, SqliteDataReader reader, bool browse, bool fmtOnly, byte done)
        {
            int count = reader.FieldCount;
            char[] kinds = new char[count];
            w.Write((byte)0x81);
            w.Write((ushort)count);
            for (int i = 0; i < count; i++)
            {
                string type = reader.GetDataTypeName(i).ToUpperInvariant();
                // Column types fold into four kinds, so dates, decimals and floating-point values
                // all go out as Unicode text, unlike SQL Server, which sends each in its own type.
                kinds[i] = type == "BIGINT" || type == "INTEGER" ? 'L' : type.Contains("INT") ? 'I' : type.Contains("BINARY") || type.Contains("BLOB") ? 'B' : 'S';
                w.Write(0u);
                w.Write((ushort)9);
                if (kinds[i] == 'L') w.Write(new byte[] { 0x26, 8 });
                if (kinds[i] == 'I') w.Write(new byte[] { 0x26, 4 });
                if (kinds[i] == 'B') w.Write(new byte[] { 0xA5, 0x40, 0x1F });
                if (kinds[i] == 'S') w.Write(new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 });
                BVarChar(w, reader.GetName(i));
            }
            if (browse)
            {
                DataRow[] columns = reader.GetSchemaTable().Rows.Cast<DataRow>().ToArray();
                List<string> tables = columns.Select(c => Convert.ToString(c["BaseTableName"])).Where(t => t != "").Distinct().ToList();
                Token(w, 0xA4, t =>
                {
                    foreach (string table in tables)
                    {
                        t.Write((byte)1);
                        t.Write((ushort)table.Length);
                        t.Write(Encoding.Unicode.GetBytes(table));
                    }
                });
                Token(w, 0xA5, t =>
                {
                    for (int i = 0; i < count; i++)
                    {
                        int table = tables.IndexOf(Convert.ToString(columns[i]["BaseTableName"])) + 1;
                        string baseName = Convert.ToString(columns[i]["BaseColumnName"]);
                        bool renamed = table > 0 && baseName != reader.GetName(i);
                        t.Write(new byte[] { (byte)(i + 1), (byte)table, (byte)((table == 0 ? 4 : 0) | (true.Equals(columns[i]["IsKey"]) ? 8 : 0) | (renamed ? 0x20 : 0)) });
                        if (renamed) BVarChar(t, baseName);
                    }
                });
            }
            long rows = 0;
            while (!fmtOnly && reader.Read())
            {
                rows++;
                w.Write((byte)0xD1);
                for (int i = 0; i < count; i++)
                {
                    object value = reader.GetValue(i);
                    bool isNull = value is DBNull;
                    if (kinds[i] == 'L') w.Write(isNull ? new byte[] { 0 } : new byte[] { 8 }.Concat(BitConverter.GetBytes(Convert.ToInt64(value))).ToArray());
                    if (kinds[i] == 'I') w.Write(isNull ? new byte[] { 0 } : new byte[] { 4 }.Concat(BitConverter.GetBytes(Convert.ToInt32(value))).ToArray());
                    if (kinds[i] == 'B' || kinds[i] == 'S')
                    {
                        byte[] bytes = isNull ? null : value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value));
                        w.Write((ushort)(isNull ? 0xFFFF : bytes.Length));
                        if (!isNull) w.Write(bytes);
                    }
                }
            }
            return Done(w, done, 0x10, 0xC1, rows);
        }

        // Writes a DONE, DONEINPROC or DONEPROC token and gives the place of its status byte.
        static long Done(BinaryWriter w, byte token, ushort status, ushort curCmd, long count)
        {
            w.Write(token);
            w.Flush();
            long place = w.BaseStream.Position;
            w.Write(status);
            w.Write(curCmd);
            w.Write(count);
            return place;
        }

        static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            MemoryStream content = new MemoryStream();
            body(new BinaryWriter(content));
            w.Write(token);
            w.Write((ushort)content.Length);
            w.Write(content.ToArray());
        }

        static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
