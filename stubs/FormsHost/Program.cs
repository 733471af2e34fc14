// The host's part (stand-in for the phone's platform project): starts the app on a text screen and
// reads the screen's commands from standard input.
using System;
using Xamarin.Forms;

namespace FormsHost
{
    public static class Program
    {
        /// <summary>
        /// Creates the app, as the platform project's LoadApplication(new App()) does.
        /// </summary>
        public static Application CreateApp() => new lanreTor.App();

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
