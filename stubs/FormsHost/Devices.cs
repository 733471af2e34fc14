// The device implementations of the app's DependencyService interfaces, as the phone's platform
// project registers them: printers write what they print to files under the data folder (Printed/)
// and to the screen, the settings JSON is kept in files (Settings/), the serial, the paired printers
// and the location come from host.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing;
using ZXing.QrCode;
using lanreTor;
using lanreTor.Services;
using lanreTor.Services.Interfaces;

namespace FormsHost
{
    public partial class Host
    {
        static partial void RegisterDevices()
        {
            DependencyService.Register<IPrint, DevicePrint>();
            DependencyService.Register<IPrinter, DevicePrinter>();
            DependencyService.Register<IWebPrintService, DeviceWebPrintService>();
            DependencyService.Register<IBlueToothService, DeviceBlueToothService>();
            DependencyService.Register<IToast, DeviceToast>();
            DependencyService.Register<IFileLocator, DeviceFileLocator>();
        }
    }

    static class Printed
    {
        /// <summary>
        /// Appends text to Printed/NAME under the data folder and returns the file's path.
        /// </summary>
        public static string Append(string name, string text)
        {
            var path = Path.Combine(HostSettings.Folder("Printed"), SafeName(name));
            File.AppendAllText(path, text);
            return path;
        }

        public static string Write(string name, byte[] bytes)
        {
            var path = Path.Combine(HostSettings.Folder("Printed"), SafeName(name));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public static string Stamp() => DateTime.Now.ToString("yyyyMMdd-HHmmss-fff");

        static string SafeName(string name)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }

        public static byte[] QrPng(string text, int width, int height) =>
            ZXing.Net.Mobile.Forms.BarcodePng.Encode(text, BarcodeFormat.QR_CODE,
                new QrCodeEncodingOptions { Width = width, Height = height, CharacterSet = "UTF-8" });
    }

    /// <summary>
    /// The phone's print of the screen: prints the page on view (the app shows its print area first).
    /// </summary>
    class DevicePrint : IPrint
    {
        public Task<int> Print()
        {
            var host = Host.Current;
            var text = host.Loop.IsUiThread ? host.RenderScreen() : host.Loop.Invoke(host.RenderScreen);
            var path = Printed.Append("screen-" + Printed.Stamp() + ".txt", text);
            host.Write("[print] page printed to " + path);
            // One page printed.
            return Task.FromResult(1);
        }

        public Task<string> GetDeviceSerial() => Task.FromResult(Host.Current.Settings.DeviceSerial);
    }

    /// <summary>
    /// The network printer: the lines are written to Printed/network-ADDRESS-PORT.txt; no network
    /// connection is made.
    /// </summary>
    class DevicePrinter : IPrinter
    {
        public void Print(string ipAddress, int port, IList<string> lineToPrint)
        {
            var text = string.Join(Environment.NewLine, lineToPrint) + Environment.NewLine;
            var path = Printed.Append("network-" + ipAddress + "-" + port + ".txt", text);
            Host.Current.Write("[print " + ipAddress + ":" + port + "] " + lineToPrint.Count + " lines to " + path);
            foreach (var line in lineToPrint)
                Host.Current.Write("  " + line);
        }

        public string GetDeviceSerial() => Host.Current.Settings.DeviceSerial;

        public void closeApplication() => Host.Current.Quit();
    }

    /// <summary>
    /// The HTML print service: a printed page's HTML goes to Printed/*.html; the app's settings JSON
    /// is kept in Settings/ under the data folder.
    /// </summary>
    class DeviceWebPrintService : IWebPrintService
    {
        public void Print(WebView viewToPrint)
        {
            string html = (viewToPrint.Source as HtmlWebViewSource)?.Html;
            string path;
            if (html != null)
                path = Printed.Append("page-" + Printed.Stamp() + ".html", html);
            else
                path = Printed.Append("page-" + Printed.Stamp() + ".url.txt", (viewToPrint.Source as UrlWebViewSource)?.Url ?? "");
            Host.Current.Write("[print] HTML page printed to " + path);
        }

        public byte[] ConvertImageStream(string text, int width = 220, int height = 220) => Printed.QrPng(text, width, height);

        public string GetDeviceSerial() => Host.Current.Settings.DeviceSerial;

        static string SettingsFile(string name) => Path.Combine(HostSettings.Folder("Settings"), name);

        public Task SetVisSettingsXMLDataAsync(string json) => File.WriteAllTextAsync(SettingsFile("visSettingsXML.json"), json);

        public Task<string> GetVisSettingsXMLDataAsync() => ReadAsync(SettingsFile("visSettingsXML.json"));

        public Task<string> GetSettingsData() => ReadAsync(SettingsFile("visSettings.json"));

        public Task SetVisSettingsData(string json) => File.WriteAllTextAsync(SettingsFile("visSettings.json"), json);

        static async Task<string> ReadAsync(string path) => File.Exists(path) ? await File.ReadAllTextAsync(path) : "";
    }

    /// <summary>
    /// The Bluetooth printers and the location: the paired printers and the location are host.json's;
    /// printed text goes to Printed/NAME.txt and the screen, QR codes and images to PNG files.
    /// </summary>
    class DeviceBlueToothService : IBlueToothService
    {
        public IList<string> GetDeviceList() => Host.Current.Settings.Printers?.ToList() ?? new List<string>();

        public Task Print(string deviceName, string text, int textAlign, int textSize, int textLang)
        {
            var path = Printed.Append(deviceName + ".txt", text + Environment.NewLine);
            Host.Current.Write("[print " + deviceName + "] " + text);
            return Task.CompletedTask;
        }

        public Task PrintQR_Sunmi(string deviceName, string qrcode)
        {
            var path = Printed.Write(deviceName + "-qr-" + Printed.Stamp() + ".png", Printed.QrPng(qrcode, 220, 220));
            Printed.Append(deviceName + ".txt", "[QR " + Path.GetFileName(path) + "] " + qrcode + Environment.NewLine);
            Host.Current.Write("[print " + deviceName + "] QR code to " + path);
            return Task.CompletedTask;
        }

        public Task PrintImage(string deviceName, string qrCode)
        {
            var path = Printed.Write(deviceName + "-image-" + Printed.Stamp() + ".png", Printed.QrPng(qrCode, 220, 220));
            Printed.Append(deviceName + ".txt", "[image " + Path.GetFileName(path) + "]" + Environment.NewLine);
            Host.Current.Write("[print " + deviceName + "] image to " + path);
            return Task.CompletedTask;
        }

        public Task<(double, double)> GetLocationAsync()
        {
            var settings = Host.Current.Settings;
            return Task.FromResult((settings.Latitude, settings.Longitude));
        }
    }

    class DeviceToast : IToast
    {
        public void MakeToast(string message) => Host.Current.Write("[toast] " + message);
    }

    /// <summary>
    /// The folder the app writes its export files to: Files/ under the data folder.
    /// </summary>
    class DeviceFileLocator : IFileLocator
    {
        public string FilesLocation() => HostSettings.Folder("Files");
    }
}
