// Stand-in for Xamarin.Essentials.AppInfo: the version is the app assembly's (visMobile) version.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static Assembly App => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "visMobile")
            ?? Assembly.GetEntryAssembly();

        /// <summary>The app's version (1.0.0).</summary>
        public static string VersionString
        {
            get
            {
                var app = App;
                var version = app?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                    ?? app?.GetName().Version?.ToString();
                // The build adds "+commit" to the informational version; the phone shows only the number.
                return version?.Split('+')[0];
            }
        }

        /// <summary>The app's build number: the build part of its assembly version.</summary>
        public static string BuildString => App?.GetName().Version?.Build.ToString();
    }
}
