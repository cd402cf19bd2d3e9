// Stand-in for the host program's plug-in interface assembly: only the types and members that
// the plug-in uses, so that it builds and runs without the host program.
using System.Windows.Forms;

namespace CoreTemp.Plugin
{
    public enum eStartStatus
    {
        ESTART_SUCCESS
    }

    public enum eConfigureStatus
    {
        ECONFIGURESTATUS_SUCCESS
    }

    /// <summary>
    /// One reading of the host's sensors. Per-core arrays hold uiCoreCnt * uiCPUCnt entries,
    /// per-processor arrays uiCPUCnt; the host's buffers may be longer.
    /// </summary>
    public struct CoreTempSharedData
    {
        public uint uiCoreCnt;
        public uint uiCPUCnt;
        public float[] fTemp;
        public uint[] uiLoad;
        public uint[] uiTjMax;
        public uint[] uiTdp;
        public float[] fPower;
        public float[] fMultipliers;
    }

    /// <summary>
    /// What the host hands each plug-in: its own window, to own the plug-in's windows.
    /// </summary>
    public class CoreTempPluginProxy
    {
        public IWin32Window ParentHandle { get; set; }
    }

    public interface IPlugin
    {
        CoreTempPluginProxy CoreTempPluginProxyReference { get; set; }

        string Name { get; }

        string Description { get; }

        string Version { get; }

        eStartStatus Start();

        void Stop();

        void Update(CoreTempSharedData Data);

        eConfigureStatus Configure();

        void Remove(string Path);
    }
}
