// Stand-in for Microsoft.WindowsCE.Forms.MessageWindow of the phone's operating system: a hidden
// window that other processes find by its title and send messages to. Each window is a file in
// $DEVICE_DIR/windows (/tmp/device when unset), named by its handle and holding "pid port" and the
// title, which FindWindow and GetWindowThreadProcessId of the coredll stand-in read; a message from
// another process arrives on the window's loopback port and runs WndProc on the thread that created
// the window.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// Hidden window whose WndProc receives the messages sent or posted to its handle.
    /// </summary>
    public class MessageWindow : IDisposable
    {
        private static readonly Dictionary<IntPtr, MessageWindow> _windows = new Dictionary<IntPtr, MessageWindow>();
        private static int _lastWindow;

        /// <summary>
        /// Its handle ties the window to the creating thread: Invoke runs there when that thread
        /// handles its messages.
        /// </summary>
        private readonly Control _control = new Control();
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly IntPtr _hwnd;
        private string _text = "";

        public MessageWindow()
        {
            GC.KeepAlive(_control.Handle);
            _hwnd = new IntPtr(((long)Process.GetCurrentProcess().Id << 16) | (long)Interlocked.Increment(ref _lastWindow));
            lock (_windows)
            {
                _windows[_hwnd] = this;
            }
            _listener.Start();
            Thread listen = new Thread(Listen);
            listen.IsBackground = true;
            listen.Start();
            Publish();
        }

        public IntPtr Hwnd
        {
            get { return _hwnd; }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                Publish();
            }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        /// <summary>
        /// Runs the window procedure and returns once it has run; a zero, unknown or dead handle
        /// does nothing.
        /// </summary>
        public static void SendMessage(ref Message m)
        {
            Deliver(m, true);
        }

        /// <summary>
        /// Queues the message for the window's thread and returns at once.
        /// </summary>
        public static void PostMessage(ref Message m)
        {
            Deliver(m, false);
        }

        public void Dispose()
        {
            lock (_windows)
            {
                _windows.Remove(_hwnd);
            }
            _listener.Stop();
            File.Delete(WindowFile(_hwnd));
            _control.Dispose();
        }

        private static string WindowFile(IntPtr hWnd)
        {
            string dir = Environment.GetEnvironmentVariable("DEVICE_DIR");
            return Path.Combine(Path.Combine(String.IsNullOrEmpty(dir) ? "/tmp/device" : dir, "windows"), hWnd.ToString());
        }

        private void Publish()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(WindowFile(_hwnd)));
            File.WriteAllText(WindowFile(_hwnd), Process.GetCurrentProcess().Id + " " + ((IPEndPoint)_listener.LocalEndpoint).Port + "\n" + _text + "\n");
        }

        private static void Deliver(Message m, bool wait)
        {
            MessageWindow window;
            lock (_windows)
            {
                _windows.TryGetValue(m.HWnd, out window);
            }
            if (window != null)
            {
                window.Dispatch(m, wait);
                return;
            }
            try
            {
                string[] owner = File.ReadAllLines(WindowFile(m.HWnd))[0].Split(' ');
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, int.Parse(owner[1]));
                    BinaryWriter writer = new BinaryWriter(client.GetStream());
                    writer.Write(wait);
                    writer.Write(m.Msg);
                    writer.Write(m.WParam.ToInt64());
                    writer.Write(m.LParam.ToInt64());
                    writer.Flush();
                    if (wait)
                    {
                        client.GetStream().ReadByte();
                    }
                }
            }
            catch (Exception)
            {
                // No such window, or its process has ended: the message is lost, as on the phone.
            }
        }

        /// <summary>
        /// Runs WndProc on the window's thread: at once for a send (waiting for that thread), or
        /// queued for a post.
        /// </summary>
        private void Dispatch(Message m, bool wait)
        {
            if (!wait)
            {
                _control.BeginInvoke((MethodInvoker)delegate { WndProc(ref m); });
            }
            else if (_control.InvokeRequired)
            {
                _control.Invoke((MethodInvoker)delegate { WndProc(ref m); });
            }
            else
            {
                WndProc(ref m);
            }
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // Disposed.
                }
                using (client)
                {
                    try
                    {
                        BinaryReader reader = new BinaryReader(client.GetStream());
                        bool wait = reader.ReadBoolean();
                        Message m = Message.Create(_hwnd, reader.ReadInt32(), new IntPtr(reader.ReadInt64()), new IntPtr(reader.ReadInt64()));
                        Dispatch(m, wait);
                        if (wait)
                        {
                            client.GetStream().WriteByte(1);
                        }
                    }
                    catch (Exception)
                    {
                        // The sender went away, or the window was disposed meanwhile.
                    }
                }
            }
        }
    }
}
