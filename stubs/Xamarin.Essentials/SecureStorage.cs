// Stand-in for Xamarin.Essentials.SecureStorage: the values are kept in securestorage.json in the
// data folder (VISMOBILE_DATA, default ~/.visMobile).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key)
        {
            var all = DataFolder.ReadJson(DataFolder.File("securestorage.json"));
            return Task.FromResult(all.TryGetValue(key, out var value) ? value : null);
        }
    }
}
