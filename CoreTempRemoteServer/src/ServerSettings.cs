/*
 * Holds the plug-in's listening port as a user-scoped setting, 5200 until another value is saved.
 * One synchronized instance is shared by every caller, and a set value outlasts the program only
 * once Save is called.
 */
namespace CoreTempRemoteServer
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class ServerSettings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so its members can be used from several threads.
        /// </summary>
        private static ServerSettings defaultInstance = ((ServerSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ServerSettings())));

        public static ServerSettings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5200")]
        public ushort ListeningPort
        {
            get
            {
                return ((ushort)(this["ListeningPort"]));
            }
            set
            {
                this["ListeningPort"] = value;
            }
        }
    }
}
