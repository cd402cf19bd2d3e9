/*
 * Tests the plug-in end to end over TCP. Each Update sends one JSON line holding the reading,
 * trimmed to its counts, and the memory status. A client that connects receives the latest
 * snapshot first, and Stop closes every client along with the listening port. Each test starts a
 * plug-in on the saved port through StartPlugin and stops it at the end, so the next test can bind
 * that port again.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using CoreTemp.Plugin;
using CoreTempRemoteServer;
using Xunit;

namespace Tests
{
    [Collection("Plug-in port")]
    public class CoreTempPluginTests
    {
        /// <summary>
        /// The shape of a sent line, used for deserializing: the reading under CpuInfo and the
        /// memory figures keyed by property name.
        /// </summary>
        public class JsonLine
        {
            public CoreTempSharedData CpuInfo;
            public Dictionary<string, ulong> MemoryInfo;
        }

        private readonly JavaScriptSerializer m_Serializer = new JavaScriptSerializer();

        /// <summary>
        /// 2 processors with 2 cores each, in host buffers longer than the counts need.
        /// </summary>
        private static CoreTempSharedData reading()
        {
            // The trailing 99s lie past the counts. Per-core arrays need 2 * 2 = 4 entries and
            // per-processor arrays 2, so any 99 in the output would mean a whole buffer was sent.
            return new CoreTempSharedData
            {
                uiCPUCnt = 2,
                uiCoreCnt = 2,
                fTemp = new float[] { 40, 41, 42, 43, 99, 99 },
                uiLoad = new uint[] { 1, 2, 3, 4, 99, 99 },
                fMultipliers = new float[] { 30, 31, 32, 33, 99, 99 },
                uiTjMax = new uint[] { 100, 90, 99 },
                uiTdp = new uint[] { 65, 95, 99 },
                fPower = new float[] { 20.5f, 30.5f, 99 }
            };
        }

        /// <summary>
        /// As the host joins a plug-in: its window is handed on before Start.
        /// </summary>
        internal static IPlugin StartPlugin()
        {
            IPlugin plugin = new CoreTempPlugin();
            // A plain Form acts as the host window that owns the plug-in's windows.
            plugin.CoreTempPluginProxyReference = new CoreTempPluginProxy { ParentHandle = new System.Windows.Forms.Form() };
            plugin.Start();
            return plugin;
        }

        private void assertHoldsReading(string line)
        {
            JsonLine json = m_Serializer.Deserialize<JsonLine>(line);
            CoreTempSharedData cpuInfo = json.CpuInfo;
            // Only the first four per-core entries and the first two per-processor entries may
            // come back.
            Assert.Equal(new float[] { 40, 41, 42, 43 }, cpuInfo.fTemp);
            Assert.Equal(new uint[] { 1, 2, 3, 4 }, cpuInfo.uiLoad);
            Assert.Equal(new float[] { 30, 31, 32, 33 }, cpuInfo.fMultipliers);
            Assert.Equal(new uint[] { 100, 90 }, cpuInfo.uiTjMax);
            Assert.Equal(new uint[] { 65, 95 }, cpuInfo.uiTdp);
            Assert.Equal(new float[] { 20.5f, 30.5f }, cpuInfo.fPower);
            // Memory is checked only to be nonzero, since its figures depend on the machine.
            Assert.True(json.MemoryInfo["TotalPhysicalMemory"] > 0);
            Assert.True(json.MemoryInfo["TotalVirtualMemory"] > 0);
        }

        [Fact]
        public void UpdateSendsOneJsonLineOfTheReadingAndMemory()
        {
            IPlugin plugin = StartPlugin();
            try
            {
                using (TcpClient client = TestNet.Connect(ServerSettings.Default.ListeningPort))
                {
                    // The snapshot pushed on connect comes first.
                    TestNet.ReadLine(client);
                    // The update must arrive as a single line ending in the closing brace and
                    // CRLF.
                    plugin.Update(reading());
                    string line = TestNet.ReadLine(client);
                    Assert.EndsWith("}\r\n", line);
                    assertHoldsReading(line);
                }
            }
            finally
            {
                plugin.Stop();
            }
        }

        [Fact]
        public void ClientConnectingAfterAnUpdateReceivesThatSnapshot()
        {
            IPlugin plugin = StartPlugin();
            try
            {
                // An update sent while no client is connected still becomes the snapshot that a
                // later client receives first.
                plugin.Update(reading());
                using (TcpClient client = TestNet.Connect(ServerSettings.Default.ListeningPort))
                {
                    assertHoldsReading(TestNet.ReadLine(client));
                }
            }
            finally
            {
                plugin.Stop();
            }
        }

        [Fact]
        public void StopClosesTheClientsAndThePort()
        {
            IPlugin plugin = StartPlugin();
            using (TcpClient client = TestNet.Connect(ServerSettings.Default.ListeningPort))
            {
                TestNet.ReadLine(client);
                plugin.Stop();
                // ReadByte returns -1 at the end of the stream, showing the server closed this
                // connection.
                Assert.Equal(-1, client.GetStream().ReadByte());
            }
            // With the listener stopped, a new connection to the port is refused.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", ServerSettings.Default.ListeningPort));
        }
    }
}
