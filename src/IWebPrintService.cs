/*
 * Declares a platform contract to print a Xamarin.Forms WebView, build a byte array from text (220
 * by 220 unless sizes are given), return a device serial, and save or read settings strings
 * asynchronously.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace lanreTor
{
    public interface IWebPrintService
    {
        void Print(WebView viewToPrint);
        byte[] ConvertImageStream(string text, int width = 220, int height = 220);
        string GetDeviceSerial();
        Task SetVisSettingsXMLDataAsync(string json);
        Task<string> GetVisSettingsXMLDataAsync();
        Task<string> GetSettingsData();
        Task SetVisSettingsData(string json);
    }
}
