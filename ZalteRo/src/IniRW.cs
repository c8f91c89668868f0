/*
 * Reads and writes INI settings through the Windows profile-string API. Writes go to Settings.ini,
 * and reads come from Settings.ini or csvSettings.ini, all in the application base directory. A
 * missing file, section or key reads as an empty string. Each read returns at most 499 characters,
 * because the 500-character buffer also holds the terminating null.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ZalteRo
{
    class IniRW
    {
        /// <summary>
        /// Only WriteSettingFromINI sets this field; the read methods build their own local paths.
        /// </summary>
        private static string ini_file = null;

        [DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, uint nSize, string lpFileName);

        [DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern ulong WritePrivateProfileString(string lpAppName, string lpKeyName, string Val, string lpFileName);

        public static void WriteSettingFromINI(string Section, string Key, string data)
        {
            ini_file = AppDomain.CurrentDomain.BaseDirectory + "\\Settings.ini";
            WritePrivateProfileString(Section, Key, data, ini_file);
        }

        public static string ReadSettingFromINI(string Section, string Key)
        {
            string ini_file = AppDomain.CurrentDomain.BaseDirectory + "\\Settings.ini";
            System.Text.StringBuilder temp = new System.Text.StringBuilder(500);
            GetPrivateProfileString(Section, Key, "", temp, (uint)temp.Capacity, ini_file);
            return temp.ToString();
        }

        public static string ReadSettingFromCSVINI(string Section, string Key)
        {
            string ini_file = AppDomain.CurrentDomain.BaseDirectory + "\\csvSettings.ini";
            System.Text.StringBuilder temp = new System.Text.StringBuilder(500);
            GetPrivateProfileString(Section, Key, "", temp, (uint)temp.Capacity, ini_file);
            return temp.ToString();
        }
    }
}
