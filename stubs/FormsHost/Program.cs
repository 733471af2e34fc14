// The host's part (stand-in for the phone's platform project): starts the app on a text screen and
// reads the screen's commands from standard input.
using System;
using Xamarin.Forms;

namespace FormsHost
{
    public static partial class Program
    {
        /// <summary>
        /// The platform project's LoadApplication(new App()) (AppStart.cs).
        /// </summary>
        static partial void LoadApplication(ref Application app);

        /// <summary>
        /// Creates the app.
        /// </summary>
        public static Application CreateApp()
        {
            Application app = null;
            LoadApplication(ref app);
            return app ?? throw new InvalidOperationException("visMobile's App is not in this build of the host (AppInBuild).");
        }

        public static int Main(string[] args)
        {
            var host = new Host(CreateApp);
            host.Quitting += () => Environment.Exit(0);
            host.Start();
            host.Run(Console.In, echo: Console.IsInputRedirected);
            return 0;
        }
    }
}
