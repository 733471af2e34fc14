/*
 * Declares an awaitable print-and-serial contract and a toast contract, with nullable annotations
 * off. ColumnType sits in the global namespace, so code anywhere reaches it without a using
 * directive.
 */
#nullable disable

using System.Threading.Tasks;

namespace lanreTor.Services.Interfaces
{
    public interface IPrint
    {
        Task<int> Print();
        Task<string> GetDeviceSerial();
    }
    public interface IToast
    {
        void MakeToast(string message);
    }
}
public enum ColumnType
{
    Text = 0,
    Bool = 1
}
