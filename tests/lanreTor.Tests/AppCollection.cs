// The tests that start the app share one Xamarin.Forms platform (Device.PlatformServices,
// Application.Current and the app's static state): they run one at a time in this collection.
using Xunit;

namespace lanreTor.Tests
{
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }
}
