/*
 * Tests SimpleServer directly on a loopback port that was free when the test instance was built;
 * xUnit builds a new instance for each test. The connect helper waits until the server has listed
 * the new client, because accepting happens on the server's own threads, and other checks poll
 * with WaitFor for the same reason. The tests cover sending to every client in call order,
 * stopping, a failed start and its retry, the events' client info and index, dropping one client,
 * and moving the listener.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Logging;
using TcpServer;
using Xunit;

namespace Tests
{
    public class SimpleServerTests
    {
        /// <summary>
        /// The port is only checked to be free here; the server binds it later, at StartServer.
        /// </summary>
        private readonly ushort m_Port = TestNet.FreePort();
        private readonly SimpleServer m_Server;

        public SimpleServerTests()
        {
            m_Server = new SimpleServer(IPAddress.Loopback, m_Port);
        }

        private TcpClient connect()
        {
            // The count is taken before connecting, so the wait is for this client and not one
            // that is already listed.
            int count = m_Server.Clients.Count;
            TcpClient client = TestNet.Connect(m_Server.Port);
            Assert.True(TestNet.WaitFor(() => m_Server.Clients.Count == count + 1));
            return client;
        }

        /// <summary>
        /// StopServer comes after the clients have read, as the server's client threads have then
        /// taken their streams.
        /// </summary>
        [Fact]
        public void SendDataReachesEveryClientAndStopServerEndsThem()
        {
            m_Server.StartServer();
            using (TcpClient first = connect())
            using (TcpClient second = connect())
            {
                // Offset 1 with count 2 sends only "a\n", so the leading x and the trailing y must
                // reach no client.
                m_Server.SendData(new byte[] { (byte)'x', (byte)'a', (byte)'\n', (byte)'y' }, 1, 2);
                Assert.Equal("a\n", TestNet.ReadLine(first));
                Assert.Equal("a\n", TestNet.ReadLine(second));

                m_Server.StopServer();
                // The client list is already empty when StopServer returns. Each client then reads
                // end of stream, which ReadLine gives as an empty string.
                Assert.Empty(m_Server.Clients);
                Assert.Equal(string.Empty, TestNet.ReadLine(first));
                Assert.Equal(string.Empty, TestNet.ReadLine(second));
            }
        }

        [Fact]
        public void SendDataKeepsTheOrderOfTheCalls()
        {
            m_Server.StartServer();
            using (TcpClient client = connect())
            {
                // Two hundred separate calls from one thread must arrive in the order they were
                // made.
                for (int i = 0; i < 200; i++)
                {
                    byte[] line = Encoding.ASCII.GetBytes(i + "\n");
                    m_Server.SendData(line, 0, line.Length);
                }
                for (int i = 0; i < 200; i++)
                {
                    Assert.Equal(i + "\n", TestNet.ReadLine(client));
                }
            }
            m_Server.StopServer();
        }

        [Fact]
        public void StartServerOnAPortInUseLogsTheErrorAndCanBeRetried()
        {
            Logger logger = new Logger("test", LoggingTargets.String);
            logger.BeginLogging();
            m_Server.Logger = logger;
            // Another listener holds the port, so the server cannot bind it.
            TcpListener other = new TcpListener(IPAddress.Loopback, m_Port);
            other.Start();
            m_Server.StartServer();
            // StartServer does not throw here. The failure shows later, as IsStarted turning false
            // and the socket error appearing in the log.
            Assert.True(TestNet.WaitFor(() => !m_Server.IsStarted));
            Assert.Contains("Server Socket Exception", logger.LogText);

            other.Stop();
            // Once the port is free again, the same server starts and accepts connections.
            m_Server.StartServer();
            connect().Close();
            // A client closing its end is removed from the server's list.
            Assert.True(TestNet.WaitFor(() => m_Server.Clients.Count == 0));
            m_Server.StopServer();
        }

        [Fact]
        public void EventsCarryTheClientsInfoAndIndex()
        {
            List<ClientEventArgs> connected = new List<ClientEventArgs>();
            List<ClientEventArgs> received = new List<ClientEventArgs>();
            List<ClientEventArgs> disconnected = new List<ClientEventArgs>();
            m_Server.ClientConnected += (sender, e) => connected.Add(e);
            m_Server.DataReceived += (sender, e) => received.Add(e);
            m_Server.ClientDisconnected += (sender, e) => disconnected.Add(e);
            m_Server.StartServer();

            using (TcpClient first = connect())
            {
                TcpClient second = connect();
                // Index is the client's place in Clients, so the second client carries 1 in every
                // event, and each event carries the same TcpClientInfo instance.
                TcpClientInfo secondInfo = m_Server.Clients[1];
                Assert.True(TestNet.WaitFor(() => connected.Count == 2));
                Assert.Equal(1, connected[1].Index);
                Assert.Same(secondInfo, connected[1].TcpClientInfo);

                // Bytes written by a client arrive in DataReceived along with that client's info
                // and index.
                second.GetStream().Write(new byte[] { 1, 2, 3 }, 0, 3);
                Assert.True(TestNet.WaitFor(() => received.Count == 1));
                Assert.Equal(1, received[0].Index);
                Assert.Same(secondInfo, received[0].TcpClientInfo);
                Assert.Equal(new byte[] { 1, 2, 3 }, received[0].Data);

                second.Close();
                Assert.True(TestNet.WaitFor(() => disconnected.Count == 1));
                Assert.Equal(1, disconnected[0].Index);
                Assert.Same(secondInfo, disconnected[0].TcpClientInfo);
            }
            m_Server.StopServer();
        }

        [Fact]
        public void DisconnectClientDropsThatClient()
        {
            m_Server.StartServer();
            using (TcpClient first = connect())
            using (TcpClient second = connect())
            {
                // Dropping the first client leaves the second at index 0, and the dropped client
                // reads end of stream.
                m_Server.DisconnectClient(m_Server.Clients[0]);
                Assert.True(TestNet.WaitFor(() => m_Server.Clients.Count == 1));
                Assert.Equal(second.Client.LocalEndPoint, m_Server.Clients[0].RemoteEndPoint);
                Assert.Equal(string.Empty, TestNet.ReadLine(first));
            }
            m_Server.StopServer();
        }

        [Fact]
        public void SettingPortMovesTheListener()
        {
            m_Server.StartServer();
            // Setting Port while the server runs moves the listener; connect uses the new Port, so
            // the accept proves the move.
            m_Server.Port = TestNet.FreePort();
            connect().Close();
            Assert.True(TestNet.WaitFor(() => m_Server.Clients.Count == 0));
            m_Server.StopServer();
        }
    }
}
