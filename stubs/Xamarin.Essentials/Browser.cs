// Stand-in for Xamarin.Essentials.Browser: there is no browser on the text screen, so the address
// asked for is printed.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.Out.WriteLine("[browser] open " + uri);
            return Task.CompletedTask;
        }
    }
}
