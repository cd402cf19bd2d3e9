using System;
using System.Windows.Forms;
using Logging;
using TcpServer;

namespace CoreTempRemoteServer
{
    public partial class ConfigurationForm : Form
    {
        private SimpleServer m_Server;
        private Logger m_Logger;

        public ConfigurationForm(SimpleServer i_Server, Logger i_Logger)
        {
            InitializeComponent();
            m_Server = i_Server;
            m_Logger = i_Logger;
        }

        private void ConfigurationForm_Load(object sender, EventArgs e)
        {
            numericUpDownPort.Value = ServerSettings.Default.ListeningPort;
            checkBoxLogging.Checked = m_Logger.LoggingEnabled;
            fillClients();
            m_Server.ClientConnected += server_ClientsChanged;
            m_Server.ClientDisconnected += server_ClientsChanged;
        }

        private void ConfigurationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_Server.ClientConnected -= server_ClientsChanged;
            m_Server.ClientDisconnected -= server_ClientsChanged;
        }

        /// <summary>
        /// The server raises its events on its own threads while holding its lock, so the list is
        /// filled later on this form's thread; Invoke could wait on a thread that waits on that lock.
        /// </summary>
        private void server_ClientsChanged(object sender, ClientEventArgs e)
        {
            BeginInvoke(new MethodInvoker(fillClients));
        }

        private void fillClients()
        {
            listViewClients.Items.Clear();
            foreach (TcpClientInfo clientInfo in m_Server.Clients)
            {
                ListViewItem item = new ListViewItem(new string[] { clientInfo.RemoteEndPoint.ToString(), clientInfo.ConnectedOn.ToString() });
                item.Tag = clientInfo;
                listViewClients.Items.Add(item);
            }
        }

        /// <summary>
        /// The saved port takes effect when the plugin is next created; the running server keeps
        /// its port.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            ServerSettings.Default.ListeningPort = (ushort)numericUpDownPort.Value;
            ServerSettings.Default.Save();
        }

        private void checkBoxLogging_CheckedChanged(object sender, EventArgs e)
        {
            m_Logger.LoggingEnabled = checkBoxLogging.Checked;
        }

        private void buttonDisconnect_Click(object sender, EventArgs e)
        {
            if (listViewClients.SelectedItems.Count > 0)
            {
                m_Server.DisconnectClient((TcpClientInfo)listViewClients.SelectedItems[0].Tag);
            }
        }
    }
}
