// Stand-in for Xamarin.Essentials.FileSystem: the app's data folder is AppData under the stand-in's
// data folder (VISMOBILE_DATA, default ~/.visMobile).
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => DataFolder.Folder("AppData");
    }
}
