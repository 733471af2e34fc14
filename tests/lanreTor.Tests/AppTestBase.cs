// What the job tests share: the app started as FormsHost starts it, on a fresh data folder and a
// fresh stand-in server catalog; rows added to the server by the test's own call; and the logged-in
// state reached the way the login code reaches it. The device-registration check stays in force: a
// test that goes behind it stores, by its own call, the local record an activated device has (as
// DevicePageModel stores it).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using FormsHost;
using lanreTor.Services;
using lanreTor.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace lanreTor.Tests
{
    [Collection("App")]
    public abstract class AppTestBase : IDisposable
    {
        protected const string Serial = "TEST-DEVICE-0001";
        protected readonly string Catalog = "vis" + Guid.NewGuid().ToString("N").Substring(0, 8);
        protected readonly string Data;
        protected Host host;

        protected AppTestBase()
        {
            Data = Path.Combine(Path.GetTempPath(), "visMobile-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            Environment.SetEnvironmentVariable("VISMOBILE_DATA", Data);
            Environment.SetEnvironmentVariable("VISMOBILE_SQLSERVER_DATA", Path.Combine(Data, "sqlserver"));
            new HostSettings { DeviceSerial = Serial, Printers = new List<string> { "InnerPrinter" } }.Save();
            // The server settings as ServerPage saves them: the stand-in server on this machine.
            Preferences.Set("visServerName", "localhost");
            Preferences.Set("visServerDataName", Catalog);
            Preferences.Set("visSqlName", "sa");
            Preferences.Set("visSqlPassword", "stand-in");
        }

        public virtual void Dispose()
        {
            host?.Stop();
        }

        protected void StartApp()
        {
            host?.Stop();
            FreshProcess();
            host = new Host(Program.CreateApp, TextWriter.Null);
            host.Start();
            Assert.IsType<LoginPage>(host.CurrentPage);
        }

        /// <summary>
        /// A start of the app on the phone is a new process: the app's static state starts as
        /// declared (clsCommon's cached lists empty, no current customer or login, no POS session).
        /// </summary>
        static void FreshProcess()
        {
            foreach (var field in typeof(clsCommon).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
                if (!field.IsInitOnly && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(null, Activator.CreateInstance(field.FieldType));
            clsCommon.UserList = null;
            clsCommon.loginInfo = null;
            clsCommon.CurrentCustomerInfo = null;
            clsModule.GetSessionId = 0;
            clsModule.GetSessionName = "";
            clsModule.GetSessionDate = default(DateTime);
        }

        protected void Login(string user, string password)
        {
            host.Execute("type loginText1 " + user);
            host.Execute("type loginText2 " + password);
            host.Execute("tap btnLogin");
        }

        /// <summary>
        /// Runs SQL on the stand-in server's catalog of this test, values as parameters
        /// (@p0, @p1 …); returns the first value of the first row.
        /// </summary>
        protected object Sql(string sql, params object[] values)
        {
            using (var connection = new SqlConnection("Data Source=localhost;Initial Catalog=" + Catalog + ";User Id=sa;Password=stand-in"))
            {
                connection.Open();
                using (var command = new SqlCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Rows of a query on the server, for checking what a job wrote.
        /// </summary>
        protected DataTable Rows(string sql, params object[] values)
        {
            using (var connection = new SqlConnection("Data Source=localhost;Initial Catalog=" + Catalog + ";User Id=sa;Password=stand-in"))
            {
                connection.Open();
                using (var command = new SqlCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                    var table = new DataTable();
                    using (var reader = command.ExecuteReader())
                        table.Load(reader);
                    return table;
                }
            }
        }

        /// <summary>
        /// What the paired printer InnerPrinter has printed so far (the host's Printed/ file).
        /// </summary>
        protected string Printed()
        {
            var path = Path.Combine(Data, "Printed", "InnerPrinter.txt");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        protected void AddServerUser(int uid, string name, string password, long opt5)
        {
            Sql("INSERT INTO tblUsers (UID, ANa, ENa, Password, BranchID, IsMain, Opt1, Opt2, Opt3, Opt4, Opt5) " +
                "VALUES (@p0, @p1, @p1, @p2, 1, 1, 0, 0, 0, 0, @p3)", uid, name, password, opt5);
        }

        /// <summary>
        /// The local record of an activated device, stored the way DevicePageModel stores the
        /// server's active record: in the local database and in the settings JSON.
        /// </summary>
        protected void StoreActivatedDevice()
        {
            var info = new VisVersionInfo
            {
                MyName = Serial,
                MyActive = 1,
                MyDate = DateTime.Now,
                ExpDate = DateTime.Now.AddDays(30),
                GetGuid = Guid.NewGuid(),
                Company = "Test company",
                DevName = "Test device",
                CountryName = "Test"
            };
            DependencyService.Get<IMainService>().ReLoadDeviceIsRegisterAsync(info).GetAwaiter().GetResult();
            DependencyService.Get<IWebPrintService>().SetVisSettingsData(JsonConvert.SerializeObject(info)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// From the menu of an online login (which stores the login the offline login checks):
        /// Settings > Load keeps the items, customers, accounts and document types on the device;
        /// then the app starts again and logs in with "Work Offline" checked, landing on TasksPage.
        /// </summary>
        protected TasksPage LoadSettingsAndLoginOffline(string name = "seller", string password = "pass7")
        {
            host.Execute("tap btnSettings");
            host.Execute("tap Load");
            host.Execute("tap Load Items");
            host.Execute("tap Load Customers");
            host.Execute("tap Load Tools");
            StartApp();
            host.Execute("check check#1 on");
            Login(name, password);
            return Assert.IsType<TasksPage>(host.CurrentPage);
        }

        /// <summary>
        /// Starts the app and logs in online as a server user (Opt5 bit 1 and every menu tile
        /// shown), landing on TasksPage.
        /// </summary>
        protected TasksPage LoginOnline(int uid = 7, string name = "seller", string password = "pass7", long opt5 = 2)
        {
            StartApp();
            StoreActivatedDevice();
            AddServerUser(uid, name, password, opt5);
            Login(name, password);
            return Assert.IsType<TasksPage>(host.CurrentPage);
        }
    }
}
