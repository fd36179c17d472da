// Stand-in for the ASCOM Platform's profile store (ASCOM.Utilities.Profile), which is not to be
// had here. Values are kept for real under
// HKEY_CURRENT_USER\Software\ASCOM\<DeviceType> Drivers\<driverId>\<subkey>; Mono keeps that
// registry on disk. Only the members the driver calls.
using System;
using Microsoft.Win32;

namespace ASCOM.Utilities
{
    public class Profile : IDisposable
    {
        public string DeviceType { get; set; } = "Telescope";

        private string KeyPath(string driverId, string subkey)
        {
            string path = @"Software\ASCOM\" + DeviceType + @" Drivers\" + driverId;
            return string.IsNullOrEmpty(subkey) ? path : path + @"\" + subkey;
        }

        /// <summary>
        /// Returns the value, or "" when it is missing.
        /// </summary>
        public string GetValue(string driverId, string name, string subkey)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath(driverId, subkey)))
            {
                return key == null ? "" : Convert.ToString(key.GetValue(name, ""));
            }
        }

        public void WriteValue(string driverId, string name, string value, string subkey)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath(driverId, subkey)))
            {
                key.SetValue(name, value);
            }
        }

        public void Dispose()
        {
        }
    }
}
