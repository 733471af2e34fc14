/*
 * Declares a smaller contract with the same Print, ShowAlert and GetDeviceSerial signatures as
 * IMainService.
 */
using System.Threading.Tasks;

namespace lanreTor.Services
{
    public interface IMainService2
    {
        Task<int> Print();

        public void ShowAlert(string caption, string message, string buttton);

        Task<string> GetDeviceSerial();
    }
}
