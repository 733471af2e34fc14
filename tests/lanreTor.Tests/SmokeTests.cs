using Xunit;
namespace lanreTor.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void HostBuilds() => Assert.NotNull(typeof(FormsHost.Program).GetMethod("Main"));
    }
}
