/*
 * Relays Core Temp's plugin callbacks to a TCP server as JSON. On each host update, the shared CPU
 * data is copied into a snapshot, memory status is refreshed, and the snapshot is serialized,
 * ASCII-encoded, terminated with CR LF and passed to the server's SendData. A client that connects
 * is sent the current snapshot at once. Start opens the server and subscribes to connections; Stop
 * closes any configuration window, unsubscribes, stops the server and ends logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CoreTemp.Plugin;
using TcpServer;
using Logging;
using System.Web.Script.Serialization;
using System.IO;
using SystemInfo;

namespace CoreTempRemoteServer
{
    public class CoreTempPlugin : IPlugin
    {
        private SimpleServer m_Server;
        private Logger m_Logger;
        private ServerSettings m_Settings;
        /// <summary>
        /// One snapshot object is reused for the plugin's lifetime; host updates overwrite CpuInfo
        /// and refresh MemoryInfo in place, and connect events resend whatever it holds.
        /// </summary>
        private CoreTempInfo m_CoreTempInfo = new CoreTempInfo();
        private JavaScriptSerializer m_JsonSerializer;
        private System.Text.ASCIIEncoding m_AsciiEncoder;
        private CoreTempPluginProxy coreTempPluginProxyReference;
        private ConfigurationForm m_ConfigurationForm;

        #region IPlugin Members

        CoreTempPluginProxy IPlugin.CoreTempPluginProxyReference
        {
            get
            {
                return coreTempPluginProxyReference;
            }
            set
            {
                coreTempPluginProxyReference = value;
            }
        }

        /// <summary>
        /// The logger is built first because the server takes it. The server is created on the
        /// configured port here but is not started until Start.
        /// </summary>
        public CoreTempPlugin()
        {
            setupLogger();

            m_Settings = ServerSettings.Default;

            m_Server = new SimpleServer(m_Settings.ListeningPort, m_Logger);

            m_JsonSerializer = new JavaScriptSerializer();
            m_AsciiEncoder = new System.Text.ASCIIEncoding();
        }

        /// <summary>
        /// Closes the log when the plugin is collected without being stopped.
        /// </summary>
        ~CoreTempPlugin()
        {
            m_Logger.EndLogging();
        }

        string IPlugin.Description
        {
            get { return "Allows you to monitor Core Temp from your smart phone or tablet!"; }
        }

        string IPlugin.Name
        {
            get { return "Core Temp Remote Server"; }
        }

        string IPlugin.Version
        {
            get { return "1.1"; }
        }

        /// <summary>
        /// Only one configuration form exists at a time; a second call brings the open form forward
        /// instead of making another.
        /// </summary>
        eConfigureStatus IPlugin.Configure()
        {
            if (m_ConfigurationForm == null)
            {
                m_ConfigurationForm = new ConfigurationForm(m_Server, m_Logger);
                m_ConfigurationForm.Show(coreTempPluginProxyReference.ParentHandle);

                m_ConfigurationForm.FormClosing += new System.Windows.Forms.FormClosingEventHandler(m_ConfigurationForm_FormClosing);
            }
            else
            {
                m_ConfigurationForm.BringToFront();
                m_ConfigurationForm.Focus();
            }

            return eConfigureStatus.ECONFIGURESTATUS_SUCCESS;
        }

        /// <summary>
        /// Clearing the field lets the next Configure call build a fresh form after this one
        /// closes.
        /// </summary>
        void m_ConfigurationForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            m_ConfigurationForm = null;
        }

        void IPlugin.Remove(string Path)
        {
            
        }

        eStartStatus IPlugin.Start()
        {
            // Logging began with the plugin; this begins it again after a Stop.
            m_Logger.LoggingEnabled = true;
            m_Server.StartServer();
            m_Server.ClientConnected += new EventHandler<ClientEventArgs>(server_ClientConnected);
            return eStartStatus.ESTART_SUCCESS;
        }

        /// <summary>
        /// Before the first host update, the client gets a snapshot built from a default
        /// CoreTempSharedData.
        /// </summary>
        void server_ClientConnected(object sender, ClientEventArgs e)
        {
            Update();
        }

        void IPlugin.Stop()
        {
            if (m_ConfigurationForm != null)
            {
                m_ConfigurationForm.Close();
                m_ConfigurationForm = null;
            }

            // Removing the handler means a later Start, which adds it again, leaves a single
            // subscription.
            m_Server.ClientConnected -= server_ClientConnected;
            m_Server.StopServer();
            m_Logger.EndLogging();
        }

        void IPlugin.Update(CoreTempSharedData Data)
        {
            // The per-core and per-CPU arrays are copied into new arrays, so the snapshot does not
            // hold the array references passed in.
            prepareData(ref Data, out m_CoreTempInfo.CpuInfo);
            m_CoreTempInfo.MemoryInfo.GetMemoryStatus();
            Update();
        }

        private void Update()
        {
            string jsonData = m_JsonSerializer.Serialize(m_CoreTempInfo);

            // ASCII encoding turns any non-ASCII character into '?'. The CR LF pair ends each
            // message, so a 100-byte JSON text becomes a 102-byte buffer whose last two bytes are
            // 13 and 10.
            byte[] encodedData = m_AsciiEncoder.GetBytes(jsonData);
            byte[] buffer = new byte[encodedData.Length + 2];
            encodedData.CopyTo(buffer, 0);
            buffer[encodedData.Length] = m_AsciiEncoder.GetBytes("\r")[0];
            buffer[encodedData.Length + 1] = m_AsciiEncoder.GetBytes("\n")[0];
            m_Server.SendData(buffer, 0, buffer.Length);
        }
        #endregion

        /// <summary>
        /// The count is cores per CPU times CPUs. For example, 4 cores on 2 CPUs gives 8 entries
        /// for temperature, load and multiplier, while TjMax, TDP and power get 2, one per CPU.
        /// Null arrays stay null, and only the first count entries of each source are kept.
        /// </summary>
        private void prepareData(ref CoreTempSharedData Data, out CoreTempSharedData newData)
        {
            uint count = Data.uiCoreCnt * Data.uiCPUCnt;
            newData = Data;

            if (newData.fTemp != null)
            {
                newData.fTemp = new float[count];
                Array.Copy(Data.fTemp, newData.fTemp, count); 
            }

            if (newData.uiLoad != null)
            {
                newData.uiLoad = new uint[count];
                Array.Copy(Data.uiLoad, newData.uiLoad, count);
            }

            if (newData.uiTjMax != null)
            {
                newData.uiTjMax = new uint[Data.uiCPUCnt];
                Array.Copy(Data.uiTjMax, newData.uiTjMax, Data.uiCPUCnt);
            }

            if (newData.uiTdp != null)
            {
                newData.uiTdp = new uint[Data.uiCPUCnt];
                Array.Copy(Data.uiTdp, newData.uiTdp, Data.uiCPUCnt);
            }

            if (newData.fPower != null)
            {
                newData.fPower = new float[Data.uiCPUCnt];
                Array.Copy(Data.fPower, newData.fPower, Data.uiCPUCnt);
            }

            if (newData.fMultipliers != null)
            {
                newData.fMultipliers = new float[count];
                Array.Copy(Data.fMultipliers, newData.fMultipliers, count);
            }
        }

        /// <summary>
        /// BeginLogging here makes logging active from construction, so Start only needs to set the
        /// enabled flag again after a Stop.
        /// </summary>
        private void setupLogger()
        {
            m_Logger = new Logger("ServerLogger", LoggingTargets.TextFile);
            m_Logger.LogDateTime = true;
            m_Logger.ThreadSafe = true;
            m_Logger.BeginLogging();
        }
    }

    /// <summary>
    /// This is the object serialized by Update; its two public fields become the top-level CpuInfo
    /// and MemoryInfo names in the JSON.
    /// </summary>
    internal class CoreTempInfo
    {
        public CoreTempSharedData CpuInfo;
        public MemoryInfo MemoryInfo;

        public CoreTempInfo()
        {
            this.CpuInfo = new CoreTempSharedData();

            this.MemoryInfo = new MemoryInfo();
        }
    }
}
