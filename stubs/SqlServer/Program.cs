// Stand-in for SQL Server: listens on 127.0.0.1 (port 1433 unless told otherwise) and speaks the part of
// TDS 7.4 that System.Data.SqlClient uses: pre-login without encryption, login, SQL batches and RPC
// requests (sp_executesql and named stored procedures). Each statement and procedure call is handed on to
// MariaDB through MySqlConnector with its parameters as parameters, and MariaDB's result sets, row counts
// and output parameters go back as TDS tokens.
// Usage: SqlServerStandIn "MariaDB connection string" [port]
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string mariaDb = args.Length > 0 ? args[0] : "Server=127.0.0.1;User ID=root;";
            int port = args.Length > 1 ? int.Parse(args[1]) : 1433;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() =>
                {
                    using (client)
                    using (Session session = new Session(client.GetStream(), mariaDb))
                    {
                        try
                        {
                            session.Run();
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("session ended: " + e.Message);
                        }
                    }
                });
            }
        }
    }
}
