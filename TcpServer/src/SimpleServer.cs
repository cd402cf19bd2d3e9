#region Using Statements
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Logging;

#endregion

namespace TcpServer
{

	/// <summary>
	/// Carries the send arguments to the send thread, which takes a single object parameter, and
	/// the send thread started before it, which it waits for.
	/// </summary>
	internal class SendData
	{
		public byte[] buffer;
		public int size;
		public int offset;
		public Thread previous;
	}

	/// <summary>
	/// TCP Server that uses events to handle client connections and
	/// data received events. Simple to setup and run and can listen on
	/// any given port.
	/// </summary>
	public class SimpleServer
	{
		/// <summary>
		/// A boolean to denote whether or not this class instance should log debug
		/// messages.
		/// </summary>
		static readonly bool sk_IsDebug = false;


        #region Private Members

		private Logger m_Logger = null;
        private TcpListener m_Listener;
        private Thread m_Thread;
        private Thread m_SendThread;
        private bool m_Started;
        private ushort m_Port;
        private IPAddress m_ListenIP;

        /// <summary>
        /// Kept parallel with r_ClientInfoList: entry i of each describes the same connection, so
        /// every add and remove must touch both.
        /// </summary>
        private readonly List<TcpClient> r_Clients;
		private readonly List<TcpClientInfo> r_ClientInfoList;
        private readonly object r_Locker;

        #endregion

		#region Events

		public event EventHandler<ClientEventArgs> ClientConnected;

		public event EventHandler<ClientEventArgs> ClientDisconnected;

		public event EventHandler<ClientEventArgs> DataReceived;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the port the server listens on. If changed while running the server, it will restart the listener.
		/// </summary>
		public ushort Port
		{
			get { return m_Port; }
			set
			{
				// A ushort is never above IPEndPoint.MaxPort, so only the equality check decides
				// whether the listener restarts.
				if (value <= IPEndPoint.MaxPort && m_Port != value)
				{
					m_Port = value;
					restartListener();
				}
			}
		}

		/// <summary>
		/// Gets or sets the IP address the server listens on. If changed while running the server, it will restart the listener.
		/// </summary>
		public IPAddress ListenIP
		{
			get { return m_ListenIP; }
			set
			{
				if (value != null)
				{
					m_ListenIP = value;
					restartListener();
				}
			}
		}

		/// <summary>
		/// Gets a copy of the client connection list
		/// </summary>
		public List<TcpClientInfo> Clients
		{
			get { lock (r_Locker) { return new List<TcpClientInfo>(r_ClientInfoList); } }
		}

        public bool IsStarted
        {
            get { return this.m_Started; }
            set { this.m_Started = value; }
        }

        public Logger Logger
        {
            set { this.m_Logger = value; }
        }

		#endregion

		#region TcpServer Constructors

		/// <summary>
		/// Create a TCP server with default IP Any listener on port.
		/// </summary>
		/// <param name="i_Port">The port to listen for connections on.</param>
		public SimpleServer(ushort i_Port) : this(IPAddress.Any, i_Port)
		{}

		/// <summary>
		/// Create a TCP server with default IP Any listener on port.
		/// </summary>
		/// <param name="i_Port">The port to listen for connections on.</param>
		public SimpleServer(ushort i_Port, Logger i_Logger) : this(IPAddress.Any, i_Port, i_Logger)
		{ }

		/// <summary>
		/// Create a TCP server with an IP listener on port.
		/// </summary>
		/// <param name="i_ListenIP">The IP address to listen for connections on.</param>
		/// <param name="i_Port">The port to listen for connections on.</param>
		public SimpleServer(IPAddress i_ListenIP, ushort i_Port) : this(i_ListenIP, i_Port, null)
		{ }

		/// <summary>
		/// Create a TCP server with an IP listener on port.
		/// </summary>
		/// <param name="i_ListenIP">The IP address to listen for connections on.</param>
		/// <param name="i_Port">The port to listen for connections on.</param>
		public SimpleServer(IPAddress i_ListenIP, ushort i_Port, Logger i_Logger)
        {
			r_Locker = new object();
			r_Clients = new List<TcpClient>();
			r_ClientInfoList = new List<TcpClientInfo>();
            m_Listener = new TcpListener(i_ListenIP, i_Port);
            m_Port = i_Port;
            m_ListenIP = i_ListenIP;
            m_Logger = i_Logger;
        }

		/// <summary>
		/// Destroy the server and stop listening for connections.
		/// </summary>
		~SimpleServer()
		{
			// Runs on the finalizer thread and takes r_Locker, so it can wait on a thread still
			// holding the lock.
			StopServer();
		}

		#endregion

		#region Public Methods

		/// <summary>
        /// Asynchronously sends data to every client.
        /// </summary>
        /// <param name="i_Buffer">Buffer to be sent to clients</param>
		/// <param name="i_Offset">The initial index at which to begin sending from in the buffer.</param>
		/// <param name="i_Size">The number of bytes to send from the buffer.</param>
        public void SendData(byte[] i_Buffer, int i_Offset, int i_Size)
        {
            SendData s_Data = new SendData { buffer = i_Buffer, offset = i_Offset, size = i_Size };
			// Each call gets its own thread, which first waits for the previous call's thread, so
			// the clients get the data in the order of the calls.
			Thread SendDataThread = new Thread(sendDataThread) { Name = "Data Send Thread" };
			s_Data.previous = Interlocked.Exchange(ref m_SendThread, SendDataThread);
			SendDataThread.Start(s_Data);
        }
        
		/// <summary>
		/// Sends data to the clients in a seperate thread.
		/// </summary>
		/// <param name="i_Data">The data to send, with its offset and size.</param>
		private void sendDataThread(object i_Data)
        {
            SendData s_SendData = (SendData)i_Data;
			if (s_SendData.previous != null)
			{
				s_SendData.previous.Join();
				// Dropped once finished, so the threads do not hold each other in a chain.
				s_SendData.previous = null;
			}
			// Failing clients are collected and removed only after the loop, because removing from
			// r_Clients during the foreach would invalidate the enumerator.
			Stack<TcpClient> s_Stack = null;
            // Holding the lock for the whole broadcast stops clients being added or removed
            // mid-loop, but blocks connect and disconnect handling until every write finishes.
            lock (r_Locker)
            {
                foreach (TcpClient client in r_Clients)
                {
                    try
                    {
                        NetworkStream s_Stream = client.GetStream();
                        s_Stream.Write(s_SendData.buffer, s_SendData.offset, s_SendData.size);
                        s_Stream.Flush();
						WriteLogDebug(r_Clients.FindIndex(item => item == client) + ": Data sent, timeout: " + s_Stream.WriteTimeout.ToString());
					}
                    catch (Exception ex)
                    {
						WriteLog(r_Clients.FindIndex(item => item == client) + ": Exception occurred: " + ex.Message + Environment.NewLine + "Removing client");
						if (s_Stack == null)
						{
							s_Stack = new Stack<TcpClient>();
						}
						s_Stack.Push(client);
                    }
                }
				if (s_Stack != null)
				{
					while (s_Stack.Count > 0)
					{
						OnClientDisconnected(s_Stack.Pop());
					}
				}
            }
        }

		/// <summary>
		/// Starts the tcp server listening on the designated port.
		/// </summary>
		public void StartServer()
		{
			lock (r_Locker)
			{
				if (!m_Started)
				{
					m_Started = true;
					startListener();
				}
			}
		}

		/// <summary>
		/// Stops the server from listening on its designated port.
		/// </summary>
		public void StopServer()
		{
			lock (r_Locker)
			{
				if (m_Started)
				{
					WriteLog("Server stopped");
					m_Started = false;
					m_Listener.Stop();
					// OnClientDisconnected removes r_Clients[0], so the list shrinks each pass; if
					// that removal were skipped this loop would never end.
					while (r_Clients.Count > 0)
					{
						// A client that DisconnectClient already closed is only removed.
						if (r_Clients[0].Connected)
						{
							r_Clients[0].Client.Disconnect(false);
						}
						r_Clients[0].Close();
						OnClientDisconnected(r_Clients[0]);
					}
				}
			}
		}

		/// <summary>
		/// Disconnects the given client.
		/// </summary>
		/// <param name="i_TcpClientInfo">The information of the client to disconnect.</param>
		public void DisconnectClient(TcpClientInfo i_TcpClientInfo)
		{
			// The entry itself is removed later by the client thread once its Read fails.
			lock (r_Locker)
			{
				int s_Index = r_ClientInfoList.FindIndex(item => item == i_TcpClientInfo);
				if (s_Index >= 0)
				{
					r_Clients[s_Index].Client.Disconnect(false);
					r_Clients[s_Index].Close();
				}
			}
		}

		#endregion

		#region Listening For Clients Methods

		private void startListener()
		{
			WriteLog("Starting server, listening on " + m_ListenIP.ToString() + ":" + m_Port);
			m_Thread = new Thread(listenForClients);
			m_Thread.Name = "Listener";
			m_Thread.Start();
		}

		private void restartListener()
		{
			lock (r_Locker)
			{
				// Stopping the old listener makes its blocked AcceptTcpClient throw, ending the
				// old thread before the new one starts.
				m_Listener.Stop();
				m_Listener = new TcpListener(m_ListenIP, m_Port);
				if (m_Started)
				{
					startListener();
				}
			}
		}

		/// <summary>
		/// Listens for any client that wishes to connect.
		/// </summary>
		private void listenForClients()
		{
			try
			{
				m_Listener.Start();
				WriteLog("Server started");
				//keep the server listening for connections until the server is shutdown
				while (m_Started)
				{
					// Blocks outside the lock so other threads can use the client lists while
					// waiting for a connection.
					TcpClient s_Client = m_Listener.AcceptTcpClient();
					lock (r_Locker)
					{
						if (s_Client != null)
						{
							// A client that is already disconnected is not added here but still
							// gets a thread, which then finds no entry to remove.
							OnClientConnected(s_Client);

							//create a thread to handle communication with connected client
							Thread s_ClientThread = new Thread(handleClientComm) { Name = "Client Thread #" + (r_Clients.Count - 1) };
							s_ClientThread.Start(s_Client);
						}
						// If the server was stopped during this cycle, then break out of this while loop and go to the finally block
						if (!m_Started)
						{
							break;
						}
					}
				}
			}
			catch (SocketException s_ex)
			{
				// A SocketException is the expected result of Stop() interrupting AcceptTcpClient,
				// so it is logged only as debug, unless this is still the running server's
				// listener: then it is an error, such as the port being in use.
				lock (r_Locker)
				{
					if (m_Started && m_Thread == Thread.CurrentThread)
					{
						WriteLog("Server Socket Exception: " + s_ex.Message);
					}
					else
					{
						WriteLogDebug("Server Socket Exception: " + s_ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				WriteLog("Server Exception: " + ex.Message);
			}
			finally
			{
				// A deliberate stop cleans up, and so does an error in the running server's
				// listener, so that StartServer can start it again; a listener that
				// restartListener replaced leaves the server running.
				lock (r_Locker)
				{
					if (!m_Started || m_Thread == Thread.CurrentThread)
					{
						try { StopServer(); }
						catch { }
					}
				}
			}
        }

		/// <summary>
		/// Handles the communication with any clients that attempt to connect to the server.
		/// </summary>
		/// <param name="i_Client">The client to try and communicate with.</param>
		private void handleClientComm(object i_Client)
        {
			TcpClient s_Client = (TcpClient)i_Client;
			byte[] s_TempBuffer = new byte[4096];

            NetworkStream s_ClientStream = s_Client.GetStream();
            List<byte> s_ReceivedData = new List<byte>();
			// Bounds each broadcast write to 200 ms, so a stalled client fails fast instead of
			// holding r_Locker during SendData.
			s_ClientStream.WriteTimeout = 200;

            while (true)
            {
                int s_NumberOfBytesRead = 0;
                try
                {
                    // An IOException leaves the count at 0, so the check below ends the loop just
                    // as a closed connection does.
                    s_NumberOfBytesRead = s_ClientStream.Read(s_TempBuffer, 0, s_TempBuffer.Length);
                }
				catch (System.IO.IOException s_ex)
				{
					WriteLogDebug("IOException: " + s_ex.Message);
				}
                catch (Exception ex)
                {
					WriteLog("Listener on #" + r_Clients.FindIndex(item => item == s_Client) + ": Exception occurred: " + ex.Message);
					break;
                }

                if (0 == s_NumberOfBytesRead)
                {
                    break;
                }

                // Reads are gathered until nothing more is buffered, so one event may hold several
                // sends or part of one; e.g. 4096 + 1000 bytes arriving together give one
                // 5096-byte event.
                if(!s_ClientStream.DataAvailable)
                {
                    s_ReceivedData.AddRange(new ArraySegment<byte>(s_TempBuffer, 0, s_NumberOfBytesRead));
                    lock (r_Locker)
                    {
                        OnDataReceived(s_Client, s_ReceivedData.ToArray());
                    }
                    s_ReceivedData.Clear();
                }
                else
                {
                    s_ReceivedData.AddRange(new ArraySegment<byte>(s_TempBuffer, 0, s_NumberOfBytesRead));
                }
            }

			// if the client disconnects in the while loop, we need to populate Clients List and call the events
			lock (r_Locker)
			{
				OnClientDisconnected(s_Client);
			}
        }

        #endregion

		#region Event Invoker Methods

		protected void WriteLogDebug(string i_Text)
		{
		}

		protected void WriteLog(string i_Text)
		{
			WriteLogDebug(i_Text);
			if (m_Logger != null)
			{
				m_Logger.Write(i_Text);
			}
		}

		/// <summary>
		/// Handles actions to take when a client has connected.
		/// </summary>
		/// <param name="i_Client">The client that has connected.</param>
		protected void OnClientConnected(TcpClient i_Client)
		{
            if (i_Client.Connected)
            {
                WriteLog("Client connected");

                TcpClientInfo s_TcpClientInfo = new TcpClientInfo(i_Client.Client, System.DateTime.Now);

                r_Clients.Add(i_Client);
				r_ClientInfoList.Add(s_TcpClientInfo);

                ClientEventArgs s_EventArgs = new ClientEventArgs(s_TcpClientInfo, r_Clients.Count - 1);
				if (ClientConnected != null)
				{
					ClientConnected(this, s_EventArgs);
				}
            }
        }

		/// <summary>
		/// Handles actions to take when a client has disconnected.
		/// </summary>
		/// <param name="i_Client">The client that has disconnected.</param>
		protected void OnClientDisconnected(TcpClient i_Client)
		{
			// Returns -1 if the client was already removed, making repeated calls from the send,
			// stop and client threads harmless.
			int s_Index = r_Clients.FindIndex(item => item == i_Client);
			if (s_Index >= 0)
			{
				WriteLog("Client disconnected");

                // The args are built before removal, since s_Index is no longer valid afterwards.
                ClientEventArgs s_EventArgs = new ClientEventArgs(r_ClientInfoList[s_Index], s_Index);

				r_Clients.Remove(i_Client);
				r_ClientInfoList.RemoveAt(s_Index);

                i_Client.Close();

				if (ClientDisconnected != null)
				{
					ClientDisconnected(this, s_EventArgs);
				}
			}
		}

		/// <summary>
		/// Handles actions to take when data has been received from a particular client.
		/// </summary>
		/// <param name="i_Client">The client that has sent data.</param>
		/// <param name="i_Data">The data that the client has sent.</param>
		protected void OnDataReceived(TcpClient i_Client, byte[] i_Data)
		{
			if (i_Client.Connected)
			{
				int s_Index = r_Clients.FindIndex(item => item == i_Client);
				WriteLog(s_Index + ": Data recieved");

                ClientEventArgs s_EventArgs = new ClientEventArgs(i_Data, r_ClientInfoList[s_Index], s_Index);				
				if (DataReceived != null)
				{
					DataReceived(this, s_EventArgs);
				}
			}
		}

		#endregion
	}
}
