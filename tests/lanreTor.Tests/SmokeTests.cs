using Xunit;
namespace lanreTor.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void HostStarts() => Assert.Equal(0, FormsHost.Program.Main(new string[0]));
    }
}
