// Stand-in for SQL Server that hands the work on to MariaDB: a TDS listener that accepts SqlClient connections.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    /// <summary>
    /// Listens for TDS clients (System.Data.SqlClient) and runs their batches and procedure calls on MariaDB.
    /// No TLS: PRELOGIN answers that encryption is not supported.
    /// </summary>
    public class TdsEndpoint : IDisposable
    {
        private readonly IPAddress address;
        private readonly int port;
        private readonly string mariaDbServer;
        private readonly int mariaDbPort;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly HashSet<TcpClient> clients = new HashSet<TcpClient>();
        private TcpListener listener;

        public TdsEndpoint(string address = "127.0.0.1", int port = 1433, string mariaDbServer = "127.0.0.1", int mariaDbPort = 3306)
        {
            this.address = IPAddress.Parse(address);
            this.port = port;
            this.mariaDbServer = mariaDbServer;
            this.mariaDbPort = mariaDbPort;
        }

        /// <summary>Starts listening; each client is served on a background task.</summary>
        public void Start()
        {
            listener = new TcpListener(address, port);
            listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(stop.Token); }
                catch (Exception) { return; }
                lock (clients) clients.Add(client);
                _ = Task.Run(() =>
                {
                    try { new TdsSession(client, mariaDbServer, mariaDbPort).Run(); }
                    finally { lock (clients) clients.Remove(client); client.Dispose(); }
                });
            }
        }

        /// <summary>Stops listening and closes the open client connections.</summary>
        public void Dispose()
        {
            stop.Cancel();
            listener?.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients) client.Dispose();
                clients.Clear();
            }
        }
    }
}
