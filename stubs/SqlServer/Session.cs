// Stand-in for SQL Server: one client connection, its TDS messages, and the MariaDB connection behind it.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn
{
    internal sealed class Session : IDisposable
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const int PacketSize = 4096, ResetConnection = 0x08;

        private readonly Stream stream;
        private readonly MySqlConnection connection;
        private string database = "";

        public Session(Stream stream, string mariaDb)
        {
            this.stream = stream;
            connection = new MySqlConnection(new MySqlConnectionStringBuilder(mariaDb) { AllowUserVariables = true }.ConnectionString);
        }

        public void Run()
        {
            byte type, status;
            byte[] message;
            while ((message = ReadMessage(out type, out status)) != null)
            {
                TdsWriter reply = new TdsWriter();
                try
                {
                    if ((status & ResetConnection) != 0) Reset(reply);
                    switch (type)
                    {
                        case PreLogin: WritePreLogin(reply); break;
                        case Login7: LogIn(message, reply); break;
                        case SqlBatch: RunBatch(message, reply); break;
                        case Rpc: RunRpc(message, reply); break;
                        // An Attention message is answered only after the reply to the request
                        // before it, because messages are handled one at a time, and nothing is
                        // cancelled. SQL Server cancels the request that is still running.
                        case Attention: reply.Done(0xFD, DoneAttention, 0, 0); break;
                        default: throw new NotSupportedException("TDS message type " + type + " is not served");
                    }
                }
                catch (Exception e)
                {
                    // Tokens already written for the failing request are dropped, so the client
                    // sees only the error. SQL Server still sends the results of the statements
                    // that ran before the failing one.
                    reply = new TdsWriter();
                    reply.Error(e is MySqlException ? ((MySqlException)e).Number : 50000, e.Message);
                    reply.Done(0xFD, DoneError, 0, 0);
                }
                WriteMessage(reply.ToArray());
            }
        }

        private static void WritePreLogin(TdsWriter reply)
        {
            // Options VERSION, ENCRYPTION (not supported), INSTOPT and MARS, each as token, offset, length.
            byte[][] values = { new byte[] { 15, 0, 7, 208, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0, 1, 2, 4 };
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                reply.Byte(tokens[i]);
                reply.BigEndianUShort(offset);
                reply.BigEndianUShort(values[i].Length);
                offset += values[i].Length;
            }
            reply.Byte(0xFF);
            foreach (byte[] value in values) reply.Bytes(value);
        }

        /// <summary>
        /// Any user is let in; the login's database, if any, becomes MariaDB's current database.
        /// </summary>
        private void LogIn(byte[] login, TdsWriter reply)
        {
            int offset = BitConverter.ToUInt16(login, 68), length = BitConverter.ToUInt16(login, 70);
            database = Encoding.Unicode.GetString(login, offset, length * 2);
            connection.Open();
            if (database.Length > 0) connection.ChangeDatabase(database);
            reply.EnvChange(1, database.Length > 0 ? database : connection.Database ?? "");
            reply.CollationChange();
            // The packet size that the client asks for in its login is not read, and 4096 is
            // reported and used for every client. SQL Server grants the size that the client
            // requested.
            reply.EnvChange(4, PacketSize.ToString());
            reply.LoginAck();
            reply.Done(0xFD, 0, 0, 0);
        }

        /// <summary>
        /// SqlClient marks the first request on a connection taken from its pool: as SQL Server does, the session
        /// starts afresh (no temporary tables, variables or settings), back in the login's database, and the reset is
        /// acknowledged (ENVCHANGE 18, with empty values).
        /// </summary>
        private void Reset(TdsWriter reply)
        {
            connection.ResetConnectionAsync().GetAwaiter().GetResult();
            if (database.Length > 0) connection.ChangeDatabase(database);
            reply.EnvChange(18, "");
        }

        private void RunBatch(byte[] message, TdsWriter reply)
        {
            int start = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
            using (MySqlCommand command = new MySqlCommand(sql, connection))
                Execute(command, reply, 0xFD);
            reply.Done(0xFD, 0, 0, 0);
        }

        /// <summary>
        /// sp_executesql (procedure id 10) runs its first parameter as text with the parameters after the
        /// second; any other name is called as a MariaDB stored procedure. MariaDB sets output parameters only
        /// in procedure calls; in text they go back as they came.
        /// </summary>
        private void RunRpc(byte[] message, TdsWriter reply)
        {
            TdsReader reader = new TdsReader(message, BitConverter.ToInt32(message, 0));
            int nameLength = reader.UShort();
            int procedureId = nameLength == 0xFFFF ? reader.UShort() : 0;
            string name = procedureId == 0 ? reader.Unicode(nameLength) : null;
            reader.UShort();
            List<RpcParameter> parameters = new List<RpcParameter>();
            while (!reader.AtEnd)
                parameters.Add(reader.Parameter());
            bool executeSql = procedureId == 10 || "sp_executesql".Equals(name, StringComparison.OrdinalIgnoreCase);
            if (procedureId != 0 && !executeSql)
                throw new NotSupportedException("Procedure id " + procedureId + " is not served");
            List<RpcParameter> passed = executeSql ? parameters.Skip(2).ToList() : parameters;
            using (MySqlCommand command = new MySqlCommand(executeSql ? (string)parameters[0].Value : name, connection))
            {
                if (!executeSql) command.CommandType = CommandType.StoredProcedure;
                foreach (RpcParameter p in passed)
                {
                    MySqlParameter parameter = command.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
                    if (p.Output && !executeSql) parameter.Direction = p.Value == null ? ParameterDirection.Output : ParameterDirection.InputOutput;
                }
                Execute(command, reply, 0xFF);
                // The return status is always 0 in this stub. SQL Server returns the value that
                // the procedure returned.
                reply.ReturnStatus(0);
                for (int i = 0; i < passed.Count; i++)
                    if (passed[i].Output)
                        reply.ReturnValue(i, passed[i], command.Parameters[i].Value);
            }
            reply.Done(0xFE, 0, 0, 0);
        }

        /// <summary>
        /// Writes every result set of the command, each closed by a done token of the given kind, then its row count.
        /// </summary>
        private static void Execute(MySqlCommand command, TdsWriter reply, byte doneToken)
        {
            int affected;
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    List<TdsColumn> columns = reader.GetColumnSchema().Select(TdsColumn.For).ToList();
                    reply.ColumnMetadata(columns);
                    long rows = 0;
                    while (reader.Read())
                    {
                        reply.Row(columns, Enumerable.Range(0, columns.Count).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
                        rows++;
                    }
                    reply.Done(doneToken, DoneMore | DoneCount, 0xC1, rows);
                } while (reader.NextResult());
                affected = reader.RecordsAffected;
            }
            if (affected >= 0) reply.Done(doneToken, DoneMore | DoneCount, 0, affected);
        }

        /// <summary>
        /// A message of one or more packets; type and status are its first packet's.
        /// </summary>
        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            while (true)
            {
                if (!ReadFully(header)) return null;
                if (message.Length == 0) status = header[1];
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(body)) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        private bool ReadFully(byte[] buffer)
        {
            int read = 0, n;
            while (read < buffer.Length)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
                read += n;
            }
            return true;
        }

        private void WriteMessage(byte[] payload)
        {
            int offset = 0;
            byte packet = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + length == payload.Length;
                // The SPID bytes of every packet header are 0 here. SQL Server puts the session's
                // id in them.
                byte[] header = { Reply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(payload, offset, length);
                offset += length;
            } while (offset < payload.Length);
            stream.Flush();
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
