/*
 * Reads and writes string settings in INI files in the application base directory through the
 * Win32 GetPrivateProfileString and WritePrivateProfileString calls, imported with Unicode
 * marshalling. Writes always go to Settings.ini, while reads come from Settings.ini or
 * csvSettings.ini depending on the method. Each call rebuilds the path.
 */
using System;
using System.Text;

using System.Runtime.InteropServices; // Important for the INI files DLL functions.

namespace MelvoTra
{
    class IniRW 
    {
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]

        private static extern UInt32 GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            System.Text.StringBuilder lpReturnedString,
            UInt32 nSize,
            string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern UInt64 WritePrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string Val,
            string lpFileName);

        /// <summary>
        /// Set only by WriteSettingFromINI; the two readers declare locals of the same name and
        /// never use this field.
        /// </summary>
        private static string ini_file = null;

        public static void WriteSettingFromINI(string Section, string Key, string data)
        {
            ini_file = System.AppDomain.CurrentDomain.BaseDirectory + "\\Settings.ini";
            WritePrivateProfileString(Section, Key, data, ini_file);
        }



        public static String ReadSettingFromINI(string Section, string Key)
        {
            string ini_file = System.AppDomain.CurrentDomain.BaseDirectory + "\\Settings.ini";
            // The buffer holds 500 characters, so the API cuts a longer value to 499.
            System.Text.StringBuilder strTemp = new System.Text.StringBuilder(500);
            // The empty default means a missing file, section or key returns an empty string
            // rather than null.
            GetPrivateProfileString(Section, Key, "", strTemp, (UInt32)strTemp.Capacity, ini_file);

            return strTemp.ToString();
       }

        public static String ReadSettingFromCSVINI(string Section, string Key)
        {
            string ini_file = System.AppDomain.CurrentDomain.BaseDirectory + "\\csvSettings.ini";
            System.Text.StringBuilder strTemp = new System.Text.StringBuilder(500);
            GetPrivateProfileString(Section, Key, "", strTemp, (UInt32)strTemp.Capacity, ini_file);

            return strTemp.ToString();
        }
 }
}
