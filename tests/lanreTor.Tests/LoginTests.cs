// The login job: the app started as FormsHost starts it, driven through LoginPage on the
// text screen against a fresh stand-in database (AppTestBase). The device-registration check stays
// in force.
using System.Linq;
using lanreTor.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace lanreTor.Tests
{
    public class LoginTests : AppTestBase
    {
        [Fact]
        public void UnregisteredDeviceIsRefused()
        {
            StartApp();
            Login("admin", "1234");
            Assert.Contains(host.Alerts, a => a.Contains("This device not register ?"));
            Assert.IsType<LoginPage>(host.CurrentPage);
        }

        [Fact]
        public void OnlineLoginOpensTheMenu()
        {
            StartApp();
            StoreActivatedDevice();
            // Opt5 bit 1 chooses TasksPage.
            AddServerUser(7, "seller", "pass7", 2);
            Login("seller", "pass7");
            Assert.DoesNotContain(host.Alerts, a => a.Contains("not register") || a.Contains("incorrect"));
            Assert.IsType<TasksPage>(host.CurrentPage);
            Assert.True(clsModule.UserLoginOnline);
            Assert.Equal(7, clsModule.GetUID);
            Assert.Equal(7, clsCommon.loginInfo.UID);
            Assert.Equal("seller", Preferences.Get("visUserName", ""));
        }

        [Fact]
        public void OnlineLoginWithoutOpt5Bit1OpensTheTabs()
        {
            StartApp();
            StoreActivatedDevice();
            AddServerUser(8, "tabs", "pass8", 0);
            Login("tabs", "pass8");
            Assert.IsType<TabsTasks>(host.CurrentPage is TabbedPage ? host.CurrentPage : host.Loop.Invoke(() => host.PageChain().OfType<TabbedPage>().FirstOrDefault()));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            StartApp();
            StoreActivatedDevice();
            AddServerUser(7, "seller", "pass7", 2);
            Login("seller", "wrong");
            Assert.Contains(host.Alerts, a => a.Contains("Username or Password is incorrect !"));
            Assert.IsType<LoginPage>(host.CurrentPage);
        }

        [Fact]
        public void OfflineLoginUsesTheStoredLogin()
        {
            StartApp();
            StoreActivatedDevice();
            AddServerUser(9, "field", "pass9", 2);
            // The online login stores the login row the offline login reads.
            Login("field", "pass9");
            Assert.IsType<TasksPage>(host.CurrentPage);
            // The stored login keeps the password hashed, not as typed.
            Assert.DoesNotContain("pass9", DependencyService.Get<ServicesDB.IDatabase>().GetLoginInfoAsync().GetAwaiter().GetResult().Password);

            StartApp();
            host.Execute("check check#1 on");
            Login("field", "pass9");
            Assert.IsType<TasksPage>(host.CurrentPage);
            Assert.False(clsModule.UserLoginOnline);
            Assert.Equal(9, clsModule.GetUID);
        }
    }
}
