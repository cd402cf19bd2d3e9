// Stand-in for the host program, which is not on these machines: it loads the plug-in as the
// host does, hands it the host's window, and drives it from standard input a line at a time.
using System;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using CoreTemp.Plugin;
using CoreTempRemoteServer;

namespace CoreTempHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            IPlugin plugin = new CoreTempPlugin();
            Form window = new Form { Text = "Core Temp host stand-in" };
            plugin.CoreTempPluginProxyReference = new CoreTempPluginProxy { ParentHandle = window };
            Console.WriteLine("{0} {1}: {2}", plugin.Name, plugin.Version, plugin.Description);
            Console.WriteLine("Start: " + plugin.Start());

            // Input is read once the window has its handle, so Invoke can reach its thread.
            window.Load += delegate
            {
                new Thread(() => readInput(plugin, window)) { IsBackground = true }.Start();
            };
            Application.Run(window);
        }

        /// <summary>
        /// A JSON object is one reading of the sensors; "configure" opens the settings window;
        /// "stop" or the end of input stops the plug-in and ends the program.
        /// </summary>
        private static void readInput(IPlugin plugin, Form window)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "stop")
            {
                try
                {
                    if (line.Trim() == "configure")
                    {
                        window.Invoke(new MethodInvoker(() => Console.WriteLine("Configure: " + plugin.Configure())));
                    }
                    else
                    {
                        plugin.Update(serializer.Deserialize<CoreTempSharedData>(line));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed: " + ex.Message.Replace(Environment.NewLine, " "));
                }
            }
            window.Invoke(new MethodInvoker(() =>
            {
                plugin.Stop();
                window.Close();
            }));
        }
    }
}
