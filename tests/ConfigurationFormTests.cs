/*
 * Tests the plug-in's settings window, found through Application.OpenForms with its controls
 * looked up by name. The tests check that the plug-in keeps one window until it is closed, that
 * the client list follows the server's connections, and that a saved port is the one a later
 * plug-in listens on. The shared xUnit collection keeps these tests from running in parallel with
 * the other plug-in tests on the same port.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using CoreTemp.Plugin;
using CoreTempRemoteServer;
using Xunit;

namespace Tests
{
    [Collection("Plug-in port")]
    public class ConfigurationFormTests
    {
        private static List<ConfigurationForm> openForms()
        {
            return Application.OpenForms.OfType<ConfigurationForm>().ToList();
        }

        /// <summary>
        /// Find also searches nested controls, and Single fails the test unless exactly one control
        /// has that name.
        /// </summary>
        private static T control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void ConfigureKeepsOneWindowUntilItIsClosed()
        {
            IPlugin plugin = CoreTempPluginTests.StartPlugin();
            Assert.Equal(eConfigureStatus.ECONFIGURESTATUS_SUCCESS, plugin.Configure());
            ConfigurationForm first = Assert.Single(openForms());
            plugin.Configure();
            Assert.Same(first, Assert.Single(openForms()));

            // Once the window is closed, Configure opens a fresh one rather than the old instance.
            first.Close();
            plugin.Configure();
            Assert.NotSame(first, Assert.Single(openForms()));

            // Stop also closes any settings window that is still open.
            plugin.Stop();
            Assert.Empty(openForms());
        }

        [Fact]
        public void ClientListFollowsTheServerAndDisconnectDropsTheSelectedClient()
        {
            IPlugin plugin = CoreTempPluginTests.StartPlugin();
            try
            {
                using (TcpClient before = TestNet.Connect(ServerSettings.Default.ListeningPort))
                {
                    // The snapshot pushed on connect is read first, so this client is already
                    // listed when the form fills its list.
                    TestNet.ReadLine(before);
                    plugin.Configure();
                    ListView clients = control<ListView>(Assert.Single(openForms()), "listViewClients");
                    using (TcpClient after = TestNet.Connect(ServerSettings.Default.ListeningPort))
                    {
                        // The form refills its list later on its own thread, so the count is
                        // polled. Rows come in connection order, and the server's remote end point
                        // for a client is that client's local one.
                        Assert.True(TestNet.WaitFor(() => clients.Items.Count == 2));
                        Assert.Equal(before.Client.LocalEndPoint.ToString(), clients.Items[0].Text);

                        clients.Items[0].Selected = true;
                        // The first row is selected, so Disconnect drops the client that connected
                        // first.
                        control<Button>(Assert.Single(openForms()), "buttonDisconnect").PerformClick();
                        Assert.True(TestNet.WaitFor(() => clients.Items.Count == 1));
                        Assert.Equal(after.Client.LocalEndPoint.ToString(), clients.Items[0].Text);
                        // Each connect pushes a snapshot to every client; the end follows them.
                        while (TestNet.ReadLine(before) != string.Empty)
                        {
                        }
                    }
                }
            }
            finally
            {
                plugin.Stop();
            }
        }

        [Fact]
        public void SavedPortIsTheOneANewPluginListensOn()
        {
            // The saved port is kept here and restored in finally, because Save persists the new
            // value for later tests and runs.
            ushort savedPort = ServerSettings.Default.ListeningPort;
            // A free port means the second plug-in cannot collide with the port in use so far.
            ushort port = TestNet.FreePort();
            IPlugin plugin = CoreTempPluginTests.StartPlugin();
            plugin.Configure();
            Form form = Assert.Single(openForms());
            control<NumericUpDown>(form, "numericUpDownPort").Value = port;
            control<Button>(form, "buttonSave").PerformClick();
            plugin.Stop();
            try
            {
                // Reload rereads the saved settings, so the new plug-in takes its port from what
                // Save stored.
                ServerSettings.Default.Reload();
                plugin = CoreTempPluginTests.StartPlugin();
                using (TcpClient client = TestNet.Connect(port))
                {
                    // Any line ending in CRLF shows that a plug-in is serving on the new port.
                    Assert.EndsWith("\r\n", TestNet.ReadLine(client));
                }
                plugin.Stop();
            }
            finally
            {
                ServerSettings.Default.ListeningPort = savedPort;
                ServerSettings.Default.Save();
            }
        }
    }
}
