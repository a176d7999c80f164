using System;
using Microsoft.WindowsCE.Forms;

namespace ManagedService
{
    /// <summary>
    /// Locates the service's window by title on every call, so a service that has not yet created
    /// its message window (or has exited) is not found; PostMessage then posts nothing.
    /// </summary>
    public static class ServiceMessageHelper
    {
        public static  void SendMessage(String serviceGuid, Int32 message, Int32 Wparam, Int32 Lparam)
        {
            IntPtr serviceWindow = SystemUtils.FindWindow(IntPtr.Zero, serviceGuid);
            Message msg = Message.Create(serviceWindow, message, new IntPtr(Wparam), new IntPtr(Lparam));
            // Send waits until the service's window procedure has handled the message; the Post
            // overload below queues it and returns at once.
            MessageWindow.SendMessage(ref msg);
        }

        public static void SendMessage(string serviceGuid, int message)
        {
            // Zero for both parameters when the message carries no data.
            SendMessage(serviceGuid, message, 0, 0);
        }

        public static void PostMessage(String serviceGuid, Int32 message, Int32 Wparam, Int32 Lparam)
        {
            IntPtr serviceWindow = SystemUtils.FindWindow(IntPtr.Zero, serviceGuid);
            // A zero handle would post to the calling thread's own queue, so nothing is posted.
            if (serviceWindow == IntPtr.Zero)
                return;
            Message msg = Message.Create(serviceWindow, message, new IntPtr(Wparam), new IntPtr(Lparam));
            MessageWindow.PostMessage(ref msg);
        }

        public static void PostMessage(string serviceGuid, int message)
        {
            PostMessage(serviceGuid, message, 0, 0);
        }
    }

}
