/*
 * Reads and writes string values by section and key in one INI file through the Windows kernel32
 * profile functions. The file path is fixed when the object is constructed.
 */
using Bravorio.Common;
using System.Runtime.InteropServices;
using System.Text;

namespace Bravorio.Common
{
    public class IniFile
    {
        private string mPath;

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public string Path
        {
            get { return mPath; }
        }

        /// <summary>
        /// The path is passed unchanged to every read and write call.
        /// </summary>
        public IniFile(string iniPath)
        {
            mPath = iniPath;
        }

        public void WriteValue(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, mPath);
        }

        public string ReadValue(string section, string key)
        {
            StringBuilder retVal = new StringBuilder(255);
            // The buffer holds 255 characters including the terminator, so longer values come back
            // truncated. A missing key gives the empty default.
            GetPrivateProfileString(section, key, "", retVal, 255, mPath);
            return retVal.ToString();
        }
    }
}
