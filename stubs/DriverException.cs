// Stand-in for the ASCOM Platform's DriverException (ASCOM.Exceptions), which is not to be had
// here. Only the constructor the driver calls.
using System;

namespace ASCOM
{
    public class DriverException : Exception
    {
        public DriverException(string message) : base(message)
        {
        }
    }
}
