/*
 * Records a connected socket's remote and local endpoints together with a caller-supplied
 * connection time, and exposes them read-only.
 */
using System.Net.Sockets;

namespace TcpServer
{
	public class TcpClientInfo
	{
		private System.Net.EndPoint m_RemoteEndPoint;
		private System.Net.EndPoint m_LocalEndPoint;
		private System.DateTime m_ConnectedOn;

		/// <summary>
		/// Both endpoints are read from the socket once, here, so the properties keep returning
		/// these stored values even after the socket closes.
		/// </summary>
		public TcpClientInfo(Socket i_Socket, System.DateTime i_ConnectedOn)
		{
			m_RemoteEndPoint = i_Socket.RemoteEndPoint;
			m_LocalEndPoint = i_Socket.LocalEndPoint;
			m_ConnectedOn = i_ConnectedOn;
		}

		public System.Net.EndPoint RemoteEndPoint
		{
			get { return m_RemoteEndPoint; }
		}

		public System.Net.EndPoint LocalEndPoint
		{
			get { return m_LocalEndPoint; }
		}

		public System.DateTime ConnectedOn
		{
			get { return m_ConnectedOn; }
		}

	}
}
