/*
 * Starts a local HTTP server on a free loopback port, serving a new temporary data folder, for all
 * tests in the "PSA server" collection. It also sets web service calls to plain HTTP for the whole
 * process, and Dispose closes the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using VelriRen.PSA.Login.Common;
using Xunit;

namespace VelriRen.Tests.Support
{
    /// <summary>
    /// The PSA server stand-in (stubs/PsaServer), on a free port of this machine, serving a data folder of its own.
    /// </summary>
    public class PsaServerFixture : IDisposable
    {
        public const string Directory = "psa";
        public const string Company = "acme";
        public const string Member = "member1";

        private readonly HttpListener server;

        public PsaServerFixture()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            // The operating system picks the port for a throwaway listener, which is stopped so
            // the server can bind that port.
            Port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            DataFolder = System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "psadata-" + Guid.NewGuid().ToString("N"))).FullName;
            server = PsaServer.Program.Start(Port, DataFolder, false, false);
            // This is a static setting, so it applies to every test that talks to the server.
            WebServiceCommunication.CommunicationType = WebServiceCommunicationType.HTTP;
        }

        public int Port { get; }

        public string Site => "127.0.0.1:" + Port;

        public string DataFolder { get; }

        public void Dispose()
        {
            server.Close();
        }
    }

    /// <summary>
    /// Ties the collection name to the fixture, so xUnit makes one fixture for all tests in the
    /// collection.
    /// </summary>
    [CollectionDefinition("PSA server")]
    public class PsaServerCollection : ICollectionFixture<PsaServerFixture>
    {
    }
}
