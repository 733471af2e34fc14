/*
 * Declares a synchronous contract to send lines to an IP address and port, read a device serial,
 * and close the application.
 */
using System.Collections.Generic;

namespace lanreTor.Services
{
    public interface IPrinter
    {
        void Print(string ipAddress, int port, IList<string> lineToPrint);
        string GetDeviceSerial();
        void closeApplication();
    }
}
