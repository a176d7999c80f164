// Stand-in for Microsoft.WindowsCE.Forms.Message of the phone's operating system: a window message
// as MessageWindow sends it.
using System;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// A window message: the window it is for, its number and its two parameters.
    /// </summary>
    public struct Message
    {
        public IntPtr HWnd { get; set; }
        public int Msg { get; set; }
        public IntPtr WParam { get; set; }
        public IntPtr LParam { get; set; }

        public static Message Create(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            Message message = new Message();
            message.HWnd = hWnd;
            message.Msg = msg;
            message.WParam = wparam;
            message.LParam = lparam;
            return message;
        }
    }
}
