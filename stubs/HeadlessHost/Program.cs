// Stand-in for the Xamarin.Forms platform head's entry point (the WPF head's App): runs the app on the console.
using System;

namespace HeadlessHost
{
    public static class Program
    {
        public static int Main()
        {
            Console.WriteLine($"JALTETOR (headless). Commands: tap TEXT[@N] | type ENTRY VALUE | point X Y | save PATH | show | quit. Log: {Host.LogFile}");
            try
            {
                using (var host = Host.Start(Console.In, Console.Out))
                    host.Completion.Wait();
                return 0;
            }
            catch (Exception exception)
            {
                // The app could not be started: the cause here, the whole trace in the log.
                Console.Error.WriteLine($"! The app did not start: {exception.GetBaseException().GetType().Name}: {exception.GetBaseException().Message}");
                return 1;
            }
        }
    }
}
