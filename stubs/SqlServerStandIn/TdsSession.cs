// Stand-in for SQL Server that hands the work on to MariaDB: one TDS client connection, served against one MariaDB connection.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>Serves one client: PRELOGIN, LOGIN7, SQL batch and RPC messages (MS-TDS 7.4).</summary>
    internal sealed class TdsSession
    {
        private const byte Batch = 1, Rpc = 3, Reply = 4, Login7 = 16, PreLogin = 18;
        private const byte DoneToken = 0xFD, DoneProcToken = 0xFE;
        private const ushort DoneError = 0x02, DoneCount = 0x10;
        private const int ErrorClass = 16;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        private readonly Stream stream;
        private readonly string mariaDbServer;
        private readonly int mariaDbPort;
        private int packetSize = 4096;
        private MySqlConnection db;

        public TdsSession(TcpClient client, string mariaDbServer, int mariaDbPort)
        {
            stream = client.GetStream();
            this.mariaDbServer = mariaDbServer;
            this.mariaDbPort = mariaDbPort;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type;
                    byte[] payload = ReadMessage(out type);
                    if (payload == null || !Handle(type, payload)) return;
                }
            }
            catch (Exception) { /* client went away or sent something unreadable: drop the connection */ }
            finally { db?.Dispose(); }
        }

        private bool Handle(byte type, byte[] p)
        {
            switch (type)
            {
                case PreLogin: return HandlePreLogin(p);
                case Login7: return HandleLogin(p);
                case Batch: HandleBatch(p); return true;
                case Rpc: HandleRpc(p); return true;
                default:
                    // Only PRELOGIN, LOGIN7, SQL batch and RPC are served. Any other message type,
                    // such as an attention or a transaction manager request that SQL Server
                    // handles, gets error 50000, and the connection stays open.
                    Send(w => { Error(w, 50000, ErrorClass, "TDS message type " + type + " is not supported"); Done(w, DoneToken, DoneError, 0); });
                    return true;
            }
        }

        // ---- messages ----

        private bool HandlePreLogin(byte[] p)
        {
            // Whatever the client asks for, answer ENCRYPT_NOT_SUP; a client that requires encryption then gives up by itself.
            byte[][] options = { new byte[] { 13, 0, 0x10, 0x00, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0 /*VERSION*/, 1 /*ENCRYPTION*/, 2 /*INSTOPT*/, 4 /*MARS*/ };
            var w = new BinaryWriter(new MemoryStream());
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                w.Write(tokens[i]);
                w.Write(BinaryPrimitives.ReverseEndianness((ushort)offset));
                w.Write(BinaryPrimitives.ReverseEndianness((ushort)options[i].Length));
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] option in options) w.Write(option);
            SendPayload(((MemoryStream)w.BaseStream).ToArray());
            return true;
        }

        private bool HandleLogin(byte[] p)
        {
            int requested = BitConverter.ToInt32(p, 8);
            string user = LoginString(p, 40);
            string database = LoginString(p, 68);
            int pwOffset = BitConverter.ToUInt16(p, 44), pwLength = BitConverter.ToUInt16(p, 46) * 2;
            var pw = new byte[pwLength];
            for (int i = 0; i < pwLength; i++)
            {
                int b = p[pwOffset + i] ^ 0xA5; // undo the client's obfuscation: XOR 0xA5, then swap the nibbles back
                pw[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            string password = Encoding.Unicode.GetString(pw);

            try
            {
                var builder = new MySqlConnectionStringBuilder
                {
                    Server = mariaDbServer, Port = (uint)mariaDbPort, UserID = user, Password = password, AllowUserVariables = true
                };
                // An empty database in LOGIN7 opens MariaDB with no default database, where SQL
                // Server would switch to the login's default database.
                if (database.Length > 0) builder.Database = database;
                db = new MySqlConnection(builder.ConnectionString);
                db.Open();
            }
            catch (Exception e)
            {
                // A refusal by MariaDB keeps MariaDB's error number; only other failures get
                // 18456, the number SQL Server uses for a failed login.
                int number = e is MySqlException m ? m.Number : 18456;
                Send(w => { Error(w, number, 14, e.Message); Done(w, DoneToken, DoneError, 0); });
                return false;
            }

            if (requested >= 512 && requested <= 32767) packetSize = requested;
            Send(w =>
            {
                if (database.Length > 0) EnvChange(w, 1, database, "master");
                w.Write((byte)0xE3); w.Write((ushort)(1 + 1 + Collation.Length + 1)); w.Write((byte)7);
                w.Write((byte)Collation.Length); w.Write(Collation); w.Write((byte)0);
                byte[] name = Encoding.Unicode.GetBytes("SqlServerStandIn");
                w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
                w.Write((byte)1); w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // SQL_TSQL, TDS 7.4
                w.Write((byte)(name.Length / 2)); w.Write(name); w.Write(new byte[] { 13, 0, 0x10, 0x00 });
                EnvChange(w, 4, packetSize.ToString(), "4096");
                Done(w, DoneToken, 0, 0);
            });
            return true;
        }

        private void HandleBatch(byte[] p)
        {
            int start = BitConverter.ToInt32(p, 0); // skip ALL_HEADERS
            string sql = Encoding.Unicode.GetString(p, start, p.Length - start);
            Execute(DoneToken, sql, null);
        }

        private void HandleRpc(byte[] p)
        {
            int pos = BitConverter.ToInt32(p, 0);
            int nameLength = BitConverter.ToUInt16(p, pos); pos += 2;
            string name;
            var values = new List<object>();
            try
            {
                // Unlike SQL Server, a call by procedure id is refused; only calls by name run, as
                // a MariaDB CALL.
                if (nameLength == 0xFFFF) throw new NotSupportedException("RPC by procedure id " + BitConverter.ToUInt16(p, pos) + " is not supported");
                name = Encoding.Unicode.GetString(p, pos, nameLength * 2).Replace("[", "").Replace("]", "");
                pos += nameLength * 2 + 2; // name, OptionFlags
                while (pos < p.Length && p[pos] != 0xFF && p[pos] != 0xFE && p[pos] != 0x80)
                {
                    // Parameter names and status flags are skipped, so arguments bind by position
                    // and output parameters give nothing back.
                    pos += 1 + p[pos] * 2 + 1; // B_VARCHAR parameter name, StatusFlags
                    values.Add(ReadValue(p, ref pos));
                }
            }
            catch (Exception e)
            {
                Send(w => { Error(w, 50000, ErrorClass, e.Message); Done(w, DoneProcToken, DoneError, 0); });
                return;
            }
            var marks = new string[values.Count];
            Array.Fill(marks, "?");
            Execute(DoneProcToken, "CALL " + name + "(" + string.Join(", ", marks) + ")", values);
        }

        private void Execute(byte doneToken, string sql, List<object> values)
        {
            int rows;
            try
            {
                using (var cmd = new MySqlCommand(sql, db))
                {
                    if (values != null) foreach (object value in values) cmd.Parameters.Add(new MySqlParameter { Value = value });
                    // ExecuteNonQuery reads no rows back: a batch or call that selects sends only
                    // a DONE token with the affected count, never the column metadata and rows SQL
                    // Server would return.
                    rows = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Send(w => { Error(w, e is MySqlException m ? m.Number : 50000, ErrorClass, e.Message); Done(w, doneToken, DoneError, 0); });
                return;
            }
            Send(w =>
            {
                // The return status is always 0 here, whatever the procedure did, where SQL Server
                // sends the procedure's own return value.
                if (doneToken == DoneProcToken) { w.Write((byte)0x79); w.Write(0); } // RETURNSTATUS 0
                Done(w, doneToken, rows >= 0 ? DoneCount : (ushort)0, Math.Max(rows, 0));
            });
        }

        // ---- RPC parameter values (TYPE_INFO followed by the value): the int and nvarchar that the library sends ----

        private static object ReadValue(byte[] p, ref int pos)
        {
            byte type = p[pos++];
            switch (type)
            {
                case 0x26: // INTN: maximum length, length, value
                {
                    pos++;
                    int length = p[pos++];
                    var data = new ReadOnlySpan<byte>(p, pos, length);
                    pos += length;
                    if (length == 0) return DBNull.Value;
                    return length == 1 ? data[0] : length == 2 ? BitConverter.ToInt16(data) : length == 4 ? BitConverter.ToInt32(data) : (object)BitConverter.ToInt64(data);
                }
                case 0xE7: // NVARCHAR: maximum length, collation, length, value
                {
                    pos += 2 + 5;
                    byte[] data = ReadShortLength(p, ref pos);
                    return data == null ? DBNull.Value : (object)Encoding.Unicode.GetString(data);
                }
                default:
                    throw new NotSupportedException(string.Format("RPC parameter type 0x{0:X2} is not supported", type));
            }
        }

        private static byte[] ReadShortLength(byte[] p, ref int pos)
        {
            int length = BitConverter.ToUInt16(p, pos);
            pos += 2;
            if (length == 0xFFFF) return null;
            byte[] data = p.AsSpan(pos, length).ToArray();
            pos += length;
            return data;
        }

        // ---- tokens ----

        private static void EnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            w.Write(type);
            w.Write((byte)newValue.Length); w.Write(Encoding.Unicode.GetBytes(newValue));
            w.Write((byte)oldValue.Length); w.Write(Encoding.Unicode.GetBytes(oldValue));
        }

        private static void Error(BinaryWriter w, int number, byte errorClass, string message)
        {
            if (message.Length > 4000) message = message.Substring(0, 4000);
            byte[] text = Encoding.Unicode.GetBytes(message), server = Encoding.Unicode.GetBytes("SqlServerStandIn");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4));
            w.Write(number); w.Write((byte)1); w.Write(errorClass);
            w.Write((ushort)message.Length); w.Write(text);
            w.Write((byte)(server.Length / 2)); w.Write(server);
            w.Write((byte)0); // procedure name
            w.Write(1);       // line number
        }

        private static void Done(BinaryWriter w, byte token, ushort status, long rows)
        {
            w.Write(token); w.Write(status); w.Write((ushort)0); w.Write(rows);
        }

        private static string LoginString(byte[] p, int at)
        {
            return Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        }

        // ---- packets ----

        /// <summary>Reads packets up to the one with the end-of-message bit; null when the client has gone.</summary>
        private byte[] ReadMessage(out byte type)
        {
            type = 0;
            var message = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header)) return null;
                type = header[0];
                var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                if (!ReadExactly(body)) return null;
                message.Write(body);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        private bool ReadExactly(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            return true;
        }

        private void Send(Action<BinaryWriter> write)
        {
            var w = new BinaryWriter(new MemoryStream());
            write(w);
            SendPayload(((MemoryStream)w.BaseStream).ToArray());
        }

        private void SendPayload(byte[] payload)
        {
            int chunk = packetSize - 8;
            byte packetId = 1;
            for (int offset = 0; ; offset += chunk)
            {
                int length = Math.Min(chunk, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                var packet = new byte[8 + length];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 1 : 0);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                if (last) break;
            }
            stream.Flush();
        }
    }
}
