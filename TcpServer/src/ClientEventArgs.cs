using System;
using System.Text;

namespace TcpServer
{
	/// <summary>
	/// A class to hold arguments about events, especially useful for data received events.
	/// </summary>
	public class ClientEventArgs : EventArgs
    {
        #region Static Members

        /// <summary>
        /// Shared across all instances; bytes above 127 decode to '?', not to an error.
        /// </summary>
        private static ASCIIEncoding sk_Encoder = new ASCIIEncoding();

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the data, if any, received from the client as an ASCII string.
        /// </summary>
        public string DataString
        {
            get {
                string s_ReturnString = null;
                // A decode failure yields null rather than throwing, so callers must handle null
                // for both missing and undecodable data.
                try { s_ReturnString = (Data != null ? sk_Encoder.GetString(Data) : null); } catch { }
                return s_ReturnString;
            }
        }

        /// <summary>
        /// Gets the byte data, if any, received from the client.
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Get the client that generated the event.
        /// </summary>
        public TcpClientInfo TcpClientInfo { get; private set; }

        /// <summary>
        /// Gets the current client index for the selected client.
        /// </summary>
        public int Index { get; private set; }

		#endregion

		#region ClientEventArgs Constructors

		/// <summary>
		/// Index -1 means no position in the client list was supplied.
		/// </summary>
		public ClientEventArgs(TcpClientInfo i_TcpClientInfo) : this(null, i_TcpClientInfo, -1)
		{ }

		public ClientEventArgs(TcpClientInfo i_TcpClientInfo, int i_Index) : this(null, i_TcpClientInfo, i_Index)
		{ }

		public ClientEventArgs(byte[] i_Data, TcpClientInfo i_TcpClientInfo, int i_Index)
		{
			Data            = i_Data;
			this.TcpClientInfo  = i_TcpClientInfo;
			Index           = i_Index;
		}

        #endregion
    }
}
