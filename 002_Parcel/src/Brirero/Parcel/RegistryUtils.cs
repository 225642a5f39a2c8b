using System;
using Microsoft.Win32;

namespace Brirero.Parcel
{
    /// <summary>
    /// Reads and writes the library's settings under HKEY_CURRENT_USER\Software\Brirero (Mono keeps
    /// this registry in files under the user's home).
    /// </summary>
    public static class RegistryUtils
    {
        private const string BaseKey = @"Software\Brirero";

        public static void CreateRegistryKey(string subkey)
        {
            // CreateSubKey also creates any missing parent keys, including Software\Brirero. The
            // returned key is closed at once.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(BaseKey + "\\" + subkey))
            {
            }
        }

        public static string GetRegStringValue(string subkey, string name, string defaultValue)
        {
            object value = GetValue(subkey, name);
            return (value != null) ? value.ToString() : defaultValue;
        }

        public static bool GetRegBoolValue(string subkey, string name, bool defaultValue)
        {
            object value = GetValue(subkey, name);
            if (value == null)
                return defaultValue;
            // DWORD 0/1 or the strings "true"/"false"
            if (value is int)
                return ((int)value) != 0;
            // bool.Parse accepts only "true" or "false", in any case and with surrounding spaces.
            // Any other text throws FormatException.
            return bool.Parse(value.ToString());
        }

        public static uint GetRegDWordValue(string subkey, string name, uint defaultValue)
        {
            object value = GetValue(subkey, name);
            if (value == null)
                return defaultValue;
            // REG_DWORD comes back as a signed int
            if (value is int)
                return unchecked((uint)(int)value);
            // String values are parsed as text, and negative or non-numeric text throws.
            return uint.Parse(value.ToString());
        }

        private static object GetValue(string subkey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(BaseKey + "\\" + subkey))
            {
                // A missing subkey and a missing value both yield null, which the callers turn
                // into the default.
                return (key != null) ? key.GetValue(name) : null;
            }
        }
    }
}
