using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Config's settings are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AU3500_FWUpdater.Tests
{
    internal static class TestSupport
    {
        /// <summary>
        /// A new empty folder, which also becomes the program's data folder.
        /// </summary>
        public static string NewDataFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fwupdater-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Config.DataFolder = folder;
            return folder;
        }

        public static string FreeLocalUrl()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/";
        }
    }
}
