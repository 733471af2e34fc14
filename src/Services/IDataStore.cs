/*
 * Declares two contracts. The first is a generic asynchronous store keyed by string ids, whose
 * add, update and delete calls report a bool. The second is a device contract that lists device
 * names, sends text, QR or image output to a named device, and reads a location.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace lanreTor.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(string id);
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}

namespace lanreTor.Services
{
    public interface IBlueToothService
    {
        IList<string> GetDeviceList();
        Task Print(string deviceName, string text, int textAlign, int textSize, int textLang);
        Task PrintQR_Sunmi(string deviceName, string qrcode);
        Task PrintImage(string deviceName, string qrCode);
        /// <summary>
        /// The pair comes back as an unnamed tuple, so callers read it by position as Item1 and
        /// Item2 or by deconstruction.
        /// </summary>
        Task<(double, double)> GetLocationAsync();
    }
}
