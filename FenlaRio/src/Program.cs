using System.Threading;

namespace FenlaRio
{
    internal static class Program
    {
        /// <summary>
        /// The watchdog's start, as a program or as the service that mono-service runs: one tick every 5 seconds.
        /// </summary>
        private static void Main()
        {
            Watchdog watchdog = new Watchdog();
            while (true)
            {
                watchdog.MetodoPeriodico();
                Thread.Sleep(5000);
            }
        }
    }
}
