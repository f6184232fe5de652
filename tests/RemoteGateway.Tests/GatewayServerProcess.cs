using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace RemoteGateway.Tests
{
    /// <summary>
    /// Runs the stand-in gateway server (stubs/GatewayServer) with mono on a free port of 127.0.0.1.
    /// </summary>
    public sealed class GatewayServerProcess : IDisposable
    {
        public string Port { get; } = FreePort();
        Process process;

        public GatewayServerProcess() => Start();

        internal static string FreePort()
        {
            // Port 0 lets the system choose an unused port; the listener is stopped so the server
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        void Start()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder to the folder that holds the solution file.
            while (!File.Exists(Path.Combine(dir.FullName, "RemoteGateway.slnx")))
                dir = dir.Parent;
            var exe = Path.Combine(dir.FullName, "stubs", "GatewayServer", "bin", "Debug", "net48", "GatewayServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", exe + " " + Port) { RedirectStandardOutput = true });
            // A null line means the process ended before writing anything.
            if (process.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("The stand-in gateway server did not start");
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
