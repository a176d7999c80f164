using System;

namespace AutoCallLocker
{
    class Program
    {
        /// <summary>
        /// Starts the background service and runs its message loop until it is told to quit.
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            BackgroundService.CreateInstance().Run();
        }
    }
}
