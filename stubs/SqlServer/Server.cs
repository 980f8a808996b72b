// A stand-in for SQL Server, for development and tests only; it is not SQL Server. It listens on
// 127.0.0.1, speaks enough of the TDS protocol for System.Data.SqlClient (PRELOGIN without TLS,
// LOGIN7 for any user, SQL batches, RPC calls of kept procedures and of sp_executesql) and runs the
// statements on one in-memory SQLite database through Microsoft.Data.Sqlite.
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

namespace SqlServer
{
    public class Server : IDisposable
    {
        const int PacketSize = 4096;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        class Procedure
        {
            public string[] Parameters;
            public string Body;
        }

        readonly SqliteConnection database = new SqliteConnection("Data Source=:memory:");
        readonly Dictionary<string, Procedure> procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
        readonly TcpListener listener;

        /// <summary>
        /// Usage: SqlServer &lt;port&gt; &lt;sql files…&gt; (the schema first, then any data files).
        /// </summary>
        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]), args.Skip(1));
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs the files batch by batch (batches end at GO lines); a CREATE PROCEDURE batch is kept.
        /// </summary>
        public Server(int port, IEnumerable<string> sqlFiles)
        {
            database.Open();
            foreach (string file in sqlFiles)
            {
                foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    Match create = Regex.Match(batch, @"\bCREATE\s+PROC(?:EDURE)?\s+([\w.\[\]]+)(.*?)\bAS\b(.*)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    if (create.Success)
                        procedures[ProcedureName(create.Groups[1].Value)] = new Procedure { Parameters = Regex.Matches(create.Groups[2].Value, @"@\w+").Select(p => p.Value).ToArray(), Body = create.Groups[3].Value };
                    else if (!String.IsNullOrWhiteSpace(batch))
                        new SqliteCommand(Translate(batch), database).ExecuteNonQuery();
                }
            }
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    // the listener was stopped
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
            lock (database) database.Dispose();
        }

        static string ProcedureName(string name)
        {
            // Only the last dot-separated part is kept, with brackets trimmed, so dbo.P and
            // [x].[P] are one procedure here; SQL Server keeps procedures of different schemas
            // apart.
            return name.Split('.').Last().Trim('[', ']');
        }

        /// <summary>
        /// The two T-SQL forms of the given SQL that SQLite does not read: the table hint
        /// (nolock) is dropped and IsNULL( becomes IFNULL(.
        /// </summary>
        static string Translate(string sql)
        {
            // Only these two rewrites are made; other T-SQL, such as TOP or GETDATE(), reaches
            // SQLite unchanged and fails there, where SQL Server runs it.
            sql = Regex.Replace(sql, @"\(\s*nolock\s*\)", "", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bIsNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        // A message is one or more packets: an 8-byte header (type, status, big-endian
                        // length, …) and data; status bit 0x01 marks the last packet.
                        MemoryStream message = new MemoryStream();
                        byte[] header = new byte[8];
                        do
                        {
                            stream.ReadExactly(header);
                            byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                            stream.ReadExactly(data);
                            message.Write(data);
                        } while ((header[1] & 0x01) == 0);

                        MemoryStream response = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(response);
                        if (header[0] == 0x12) PreLogin(writer);
                        else if (header[0] == 0x10) LoginAck(writer);
                        else if (header[0] == 0x01) Batch(writer, message.ToArray());
                        else if (header[0] == 0x03) Rpc(writer, message.ToArray());
                        else continue;
                        Send(stream, response.ToArray());
                    }
                }
                catch (IOException)
                {
                    // the client closed the connection
                }
            }
        }

        static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            byte packet = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0 });
                stream.Write(data, offset, length);
                offset += length;
            } while (offset < data.Length);
        }

        static void PreLogin(BinaryWriter writer)
        {
            // VERSION at offset 11 (6 bytes), ENCRYPTION at offset 17 (1 byte: 0x02, not supported), end.
            writer.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
        }

        static void LoginAck(BinaryWriter writer)
        {
            writer.Write((byte)0xE3);  // ENVCHANGE: SQL collation
            writer.Write((ushort)(3 + Collation.Length));
            writer.Write((byte)7);
            writer.Write((byte)Collation.Length);
            writer.Write(Collation);
            writer.Write((byte)0);
            byte[] program = Encoding.Unicode.GetBytes("SqlServer stand-in");
            writer.Write((byte)0xAD);  // LOGINACK: interface 1, TDS 7.4, program name and version
            writer.Write((ushort)(1 + 4 + 1 + program.Length + 4));
            writer.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04, (byte)(program.Length / 2) });
            writer.Write(program);
            writer.Write(new byte[] { 16, 0, 0, 0 });
            Done(writer, 0xFD, 0, 0);
        }

        void Batch(BinaryWriter writer, byte[] message)
        {
            int headers = BitConverter.ToInt32(message, 0);
            Execute(writer, Encoding.Unicode.GetString(message, headers, message.Length - headers), new List<SqliteParameter>(), 0xFD, 0);
        }

        /// <summary>
        /// Runs a kept procedure with the sent values bound by name (a parameter that is not sent, or
        /// is sent as default, is NULL), or sp_executesql with its statement and parameters.
        /// </summary>
        void Rpc(BinaryWriter writer, byte[] message)
        {
            try
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(message));
                reader.ReadBytes(reader.ReadInt32() - 4);  // ALL_HEADERS
                ushort nameLength = reader.ReadUInt16();
                string name = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
                reader.ReadUInt16();  // option flags
                List<SqliteParameter> sent = new List<SqliteParameter>();
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    string parameter = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                    byte status = reader.ReadByte();
                    object value = ReadValue(reader);
                    sent.Add(new SqliteParameter(parameter, (status & 0x02) != 0 ? DBNull.Value : value));
                }
                if (name == "sp_executesql")
                    Execute(writer, (string)sent[0].Value, sent.Skip(2).ToList(), 0xFF, 0x01);
                else
                {
                    if (!procedures.TryGetValue(ProcedureName(name), out Procedure procedure))
                        throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
                    // Only the @names of the declaration are kept, so a declared default is lost:
                    // a parameter left out runs as NULL, where SQL Server uses the default or
                    // rejects the call when there is none.
                    List<SqliteParameter> bound = procedure.Parameters.Select(p => new SqliteParameter(p, sent.FirstOrDefault(s => String.Equals(s.ParameterName, p, StringComparison.OrdinalIgnoreCase))?.Value ?? DBNull.Value)).ToList();
                    Execute(writer, procedure.Body, bound, 0xFF, 0x01);
                }
            }
            catch (Exception e)
            {
                Error(writer, e.Message);
            }
            // The status is always 0 and no output parameter values are returned, whereas SQL
            // Server sends the procedure's RETURN value and its output parameters.
            writer.Write((byte)0x79);  // RETURNSTATUS 0
            writer.Write(0);
            Done(writer, 0xFE, 0, 0);
        }

        static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            if (type == 0x26)  // INTN
            {
                reader.ReadByte();
                byte length = reader.ReadByte();
                return length == 0 ? DBNull.Value : length == 8 ? reader.ReadInt64() : length == 4 ? reader.ReadInt32() : length == 2 ? reader.ReadInt16() : reader.ReadByte();
            }
            if (type != 0xE7)
                throw new NotSupportedException("The SQL Server stand-in does not read TDS type 0x" + type.ToString("X2") + ".");
            // NVARCHAR: max length, collation, then the value, or PLP chunks for nvarchar(max)
            ushort maxLength = reader.ReadUInt16();
            reader.ReadBytes(Collation.Length);
            if (maxLength != 0xFFFF)
            {
                ushort length = reader.ReadUInt16();
                return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(reader.ReadBytes(length));
            }
            if (reader.ReadUInt64() == UInt64.MaxValue) return DBNull.Value;
            MemoryStream text = new MemoryStream();
            for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32())
                text.Write(reader.ReadBytes(chunk));
            return Encoding.Unicode.GetString(text.ToArray());
        }

        /// <summary>
        /// Runs the statements and writes each result set in order (COLMETADATA, ROWs, then a done
        /// token), then a done token with the rows that the other statements affected. An error
        /// becomes an ERROR token.
        /// </summary>
        void Execute(BinaryWriter writer, string sql, List<SqliteParameter> parameters, byte doneToken, ushort more)
        {
            lock (database)
            {
                try
                {
                    using (SqliteCommand command = new SqliteCommand(Translate(sql), database))
                    {
                        command.Parameters.AddRange(parameters);
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0) WriteResult(writer, reader, doneToken);
                            } while (reader.NextResult());
                            Done(writer, doneToken, (ushort)(0x10 | more), Math.Max(0, reader.RecordsAffected));
                        }
                    }
                }
                catch (Exception e)
                {
                    Error(writer, e.Message);
                    Done(writer, doneToken, (ushort)(0x02 | more), 0);
                }
            }
        }

        static void WriteResult(BinaryWriter writer, SqliteDataReader reader, byte doneToken)
        {
            // Integer columns go out as INTN (Int32), all others as NVARCHAR text.
            bool[] isInt = new bool[reader.FieldCount];
            writer.Write((byte)0x81);
            writer.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Column types are not kept: any SQLite type name containing INT, BIGINT too, is
                // sent as a 4-byte int and every other column as nvarchar text, whereas SQL Server
                // sends each column's own type.
                isInt[i] = reader.GetDataTypeName(i).Contains("INT", StringComparison.OrdinalIgnoreCase);
                writer.Write(0);  // user type
                writer.Write((ushort)0x0001);  // nullable
                if (isInt[i]) writer.Write(new byte[] { 0x26, 4 });
                else
                {
                    writer.Write((byte)0xE7);
                    writer.Write((ushort)8000);
                    writer.Write(Collation);
                }
                writer.Write((byte)reader.GetName(i).Length);
                writer.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
            }
            object[] values = new object[reader.FieldCount];
            long rows = 0;
            for (; reader.Read(); rows++)
            {
                reader.GetValues(values);
                writer.Write((byte)0xD1);
                for (int i = 0; i < values.Length; i++)
                {
                    if (isInt[i] && values[i] == DBNull.Value) writer.Write((byte)0);
                    else if (isInt[i])
                    {
                        writer.Write((byte)4);
                        writer.Write(Convert.ToInt32(values[i]));
                    }
                    else if (values[i] == DBNull.Value) writer.Write((ushort)0xFFFF);
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(values[i], CultureInfo.InvariantCulture));
                        writer.Write((ushort)text.Length);
                        writer.Write(text);
                    }
                }
            }
            Done(writer, doneToken, 0x11, rows);
        }

        static void Done(BinaryWriter writer, byte token, ushort status, long rows)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)0);  // current command
            writer.Write(rows);
        }

        static void Error(BinaryWriter writer, string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
            writer.Write(50000);  // number
            writer.Write((byte)1);  // state
            writer.Write((byte)16);  // class: an error in the statement
            writer.Write((ushort)message.Length);
            writer.Write(text);
            writer.Write((byte)0);  // server name
            writer.Write((byte)0);  // procedure name
            writer.Write(1);  // line number
        }
    }
}
