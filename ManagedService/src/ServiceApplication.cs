using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;
using Message = Microsoft.WindowsCE.Forms.Message;

namespace ManagedService
{
    /// <summary>
    /// Base of a background service: a hidden message window titled with the service's GUID in
    /// "N" form, the registry entry that names its executable, and a message loop that runs until
    /// Quit.
    /// </summary>
    public class ServiceApplication
    {
        public delegate void RegisteredMessageHandler(ref Message message);

        /// <summary>
        /// Raised on the service's thread for each registered message that reaches its window.
        /// </summary>
        public event RegisteredMessageHandler OnRegisteredMessage;

        private const int FastLoopInterval = 10;
        private const int SlowLoopInterval = 250;
        private const String RegBaseKey = "Software\\ManagedServices\\";

        private readonly List<int> _registeredMessages = new List<int>();
        private ServiceWindow _window;
        private int _loopInterval = SlowLoopInterval;
        private bool _quit;

        public Guid ServiceGuid { get; set; }

        public string ServiceName { get; set; }

        /// <summary>
        /// Writes the service's executable to HKLM\Software\ManagedServices\GUID, then creates
        /// the window that other processes find by the GUID.
        /// </summary>
        public void RegisterService()
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(RegBaseKey + ServiceGuid.ToString("N"));
            key.SetValue("Executable", GetType().Assembly.Location);
            key.Close();
            _window = new ServiceWindow(this);
            _window.Text = ServiceGuid.ToString("N");
        }

        public void RegisterMessage(int message)
        {
            _registeredMessages.Add(message);
        }

        /// <summary>
        /// Handles messages, timers and forms at a quick pace, for calls and the settings screen.
        /// </summary>
        public void Fast()
        {
            _loopInterval = FastLoopInterval;
        }

        /// <summary>
        /// Handles them at an idle pace.
        /// </summary>
        public void Slow()
        {
            _loopInterval = SlowLoopInterval;
        }

        public void Quit()
        {
            _quit = true;
        }

        /// <summary>
        /// The service's message loop: runs until Quit, then removes the window.
        /// </summary>
        public void Run()
        {
            while (!_quit)
            {
                Application.DoEvents();
                Thread.Sleep(_loopInterval);
            }
            _window.Dispose();
        }

        private class ServiceWindow : MessageWindow
        {
            private readonly ServiceApplication _service;

            public ServiceWindow(ServiceApplication service)
            {
                _service = service;
            }

            protected override void WndProc(ref Message m)
            {
                if (_service._registeredMessages.Contains(m.Msg) && _service.OnRegisteredMessage != null)
                {
                    _service.OnRegisteredMessage(ref m);
                }
            }
        }
    }
}
