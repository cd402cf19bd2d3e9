using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    internal static class TestNet
    {
        public static ushort FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The servers start listening on their own thread, so the first attempts may be refused.
        /// </summary>
        public static TcpClient Connect(int port)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 };
                }
                catch (SocketException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Reads up to and including the next '\n', or to the end of the stream.
        /// </summary>
        public static string ReadLine(TcpClient client)
        {
            StringBuilder line = new StringBuilder();
            int value;
            while ((value = client.GetStream().ReadByte()) != -1)
            {
                line.Append((char)value);
                if (value == '\n')
                {
                    break;
                }
            }
            return line.ToString();
        }

        /// <summary>
        /// Waits up to five seconds, pumping this thread's window messages meanwhile.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 5000)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
