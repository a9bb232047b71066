/*
 * Derives and checks registration numbers from MD5 hashes. A serial is a product-specific prefix
 * from GetMainSerial followed by a four-digit hex index. GenerateCode checks a serial's prefix and
 * turns the serial into a response number that also depends on a hash of this machine's data.
 * GenerateActivateNumber turns a serial and a response number into the value that
 * IsUnlockNumberValid compares against. Every number is a GetCode hash whose hex pairs are
 * reordered into dash-separated groups of four.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace LanveRex
{
    /// <summary>
    /// Statische Klasse mit der grundlegenden Registrierungs- und Kryptographieklassen
    /// </summary>
    class Registrierung
    {
        #region Public Methods (3) 

        /// <summary>
        /// Erzeugt einen Activierungscode
        /// </summary>
        public static string GenerateCode(string serialcode, string productname, string productversion)
        {
            // The empty string is returned for an empty serial, for one with a foreign prefix, and
            // for one that does not have exactly five dash-separated blocks.
            string actcode = "";

            if (string.IsNullOrEmpty(serialcode))
            {
                return actcode;
            }

            // Seriennummer überprüfen
            if (IsValidSerial(productname, productversion, serialcode))
            {
                string[] Bloecke = serialcode.Split(new char[] { '-' });
                if (Bloecke.Length == 5)
                {
                    // Responsenummer generieren und zurueckgeben
                    actcode = GenerateResponseNumber(serialcode);
                }
            }
            return actcode;
        }

        /// <summary>
        /// Prüft ob Activationnr mit der aus Serial generierten übereinstimmt
        /// </summary>
        public static bool IsActivationNumberValid(string serial, string aserial)
        {
            // The response number is recomputed on this machine, so the result depends on the same
            // system data as GenerateCode.
            if (GenerateActivateNumber(serial, GenerateResponseNumber(serial)).CompareTo(aserial) != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prüft ob aus serial und response die übergebenen Aktivierungsnummer errechnet wird
        /// </summary>
        public static bool IsUnlockNumberValid(string serial, string responseNumber, string aserial)
        {
            // The response number is used as passed, so this check does not involve this machine's
            // data.
            if (GenerateActivateNumber(serial, responseNumber).CompareTo(aserial) != 0)
            {
                return false;
            }
            return true;
        }

        #endregion Public Methods 

        #region Private Methods (7) 

        /// <summary>
        /// Erzeugt eine Responsenummer zur Seriennummer
        /// </summary>
        private static string GenerateResponseNumber(string serial)
        {
            // Putting the machine hash in front of the serial means the same serial gives a
            // different response number on a machine with different system data.
            string code = GetSystemHash() + serial;
            code = GetCode(code);

            // BitConverter output has 16 dash-separated pairs, indices 0 to 15. Pairs are joined
            // two at a time into five blocks of four hex digits; for example, pairs 11 and 1 form
            // the first block.
            string[] Bloecke = code.Split(new char[] { '-' });
            StringBuilder sb1 = new StringBuilder();
            sb1.Append(Bloecke[11]);
            sb1.Append(Bloecke[1] + "-");
            sb1.Append(Bloecke[15]);
            sb1.Append(Bloecke[8] + "-");
            sb1.Append(Bloecke[4]);
            sb1.Append(Bloecke[7] + "-");
            sb1.Append(Bloecke[6]);
            sb1.Append(Bloecke[5] + "-");
            sb1.Append(Bloecke[3]);
            sb1.Append(Bloecke[14]);

            string rnumber = sb1.ToString();

            return rnumber;
        }

        /// <summary>
        /// Erzeugt eine Aktivierungsnummer zur Responsenummer
        /// </summary>
        private static string GenerateActivateNumber(string serial, string responseserial)
        {
            // Hashes twice; the second pass hashes the dashed hex text produced by the first.
            string code = GetCode(serial + responseserial + "ACTIVATION_SALT_PLACEHOLDER");
            code = GetCode(code);

            // Same regrouping as GenerateResponseNumber, so an activation number has the same
            // five-block shape.
            string[] Bloecke = code.Split(new char[] { '-' });
            StringBuilder sb1 = new StringBuilder();
            sb1.Append(Bloecke[11]);
            sb1.Append(Bloecke[1] + "-");
            sb1.Append(Bloecke[15]);
            sb1.Append(Bloecke[8] + "-");
            sb1.Append(Bloecke[4]);
            sb1.Append(Bloecke[7] + "-");
            sb1.Append(Bloecke[6]);
            sb1.Append(Bloecke[5] + "-");
            sb1.Append(Bloecke[3]);
            sb1.Append(Bloecke[14]);

            string rnumber = sb1.ToString();

            return rnumber;
        }

        /// <summary>
        /// Liefert den Hashwert der Systeminformationen
        /// </summary>
        private static string GetSystemHash()
        {
            return GetCode(GetSystemInformation());
        }
        
        /// <summary>
        /// Erzeugt einen MD5-Hash für einen enthaltenen String
        /// </summary>
        private static string GetCode(string TextToHash)
        {
            // Prüfe ob Eingabewert NULL ist oder die Länge 0 besitzt
            if ((TextToHash == null) || (TextToHash.Length == 0))
            {
                // Empty input gives an empty string. Splitting that yields a single block, so the
                // callers' index lookups would throw.
                return String.Empty;
            }

            // MD5CryptoServiceProvider
            MD5 md5 = new MD5CryptoServiceProvider();

            // Umwandeln in byte -  
            byte[] textToHash = Encoding.Default.GetBytes(TextToHash);

            // Aus den übergebenen Daten wird ein 128 Bit langer Hashwert generiert
            byte[] result = md5.ComputeHash(textToHash);

            // Gives 16 bytes as uppercase hex pairs joined by dashes, 47 characters in all. The
            // input bytes come from Encoding.Default, so non-ASCII text can hash differently under
            // another system code page.
            return BitConverter.ToString(result);
        }

        /// <summary>
        /// Überprüft einen Serial auf Gültigkeit
        /// </summary>
        /// <param name="produktname">zu prüfendes Produkt</param>
        /// <param name="produktversion">Version des Produkts</param>
        /// <param name="serial">eingegebene Serialnummer</param>
        /// <returns>Prüfungsergebnis</returns>
        private static bool IsValidSerial(string produktname, string produktversion, string serial)
        {
            // Only the index-0 serial is generated. Comparing only the parts before the last dash
            // ignores the index block, so any index passes. A serial without a dash makes
            // Substring(0, -1) throw.
            List<string> numbers = GetGenerateNumber(produktname, produktversion, 1, 0);
            // Seriennummer überprüfen
            //Prüfsumme mit errechneter Summe vergleichen
            // = compare,-1 = less,1 = greater
            if (numbers[0].Substring(0, numbers[0].LastIndexOf('-')).CompareTo(serial.Substring(0, serial.LastIndexOf('-'))) != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a number of valid serials
        /// </summary>
        /// <param name="produktname"></param>
        /// <param name="produktversion"></param>
        /// <param name="anzahl">Number of serials</param>
        private static List<string> GetGenerateNumber(string produktname, string produktversion, int anzahl, int lastpos)
        {
            // Both anzahl and lastpos + anzahl are capped at 65535, so the highest index is FFFE.
            // For example, lastpos 65530 with anzahl 10 gives 5 serials, ending FFFA through FFFE.
            if (anzahl > 65535)
            {
                anzahl = 65535;
            }

            string onlynumber = GetMainSerial(produktname, produktversion);

            List<string> returnvalues = new List<string>();

            if (lastpos + anzahl >= 65535)
            {
                anzahl = 65535 - lastpos;
            }
            for (int i = lastpos; i < (lastpos + anzahl); i++)
            {
                // X4 writes the index as four uppercase hex digits; for example, 10 becomes 000A.
                // This completes the fifth block after the trailing dash from GetMainSerial.
                returnvalues.Add(onlynumber + i.ToString("X4"));
            }

            return returnvalues;
        }

        /// <summary>
        /// Ermittelt Hauptteil von Serial
        /// </summary>
        /// <returns></returns>
        private static string GetMainSerial(string productname, string productversion)
        {
            // Eight pairs form four blocks, each followed by a dash, so the prefix ends with a
            // dash.
            string code = GetCode(productname + productversion + "SERIAL_SALT_PLACEHOLDER");
            string[] Bloecke = code.Split(new char[] { '-' });
            StringBuilder sb1 = new StringBuilder();
            sb1.Append(Bloecke[11]);
            sb1.Append(Bloecke[1] + "-");
            sb1.Append(Bloecke[15]);
            sb1.Append(Bloecke[8] + "-");
            sb1.Append(Bloecke[4]);
            sb1.Append(Bloecke[7] + "-");
            sb1.Append(Bloecke[6]);
            sb1.Append(Bloecke[5] + "-");

            string onlynumber = sb1.ToString();

            return onlynumber;
        }

        #endregion Private Methods 

        /// <summary>
        /// Liefert die gesammelten Systeminformationen als String
        /// </summary>
        public static string GetSystemInformation()
        {
            StringBuilder systeminfo = new StringBuilder();
            string os_info = Environment.OSVersion.Version.ToString();
            string board_id = Win32.GetMainBoardID();
            // The first character of the system directory, which is the system volume's drive
            // letter.
            string hd_id = Win32.GetVolumeSerial(Environment.SystemDirectory.Substring(0, 1));
            string cpu_id = Win32.GetProcessorID();

            Win32.NativeMethods.SYSTEM_INFO sys_info = new Win32.NativeMethods.SYSTEM_INFO();
            Win32.NativeMethods.GetSystemInfo(sys_info);

            List<string> mac_id_list = Win32.GetNetworkID();
            StringBuilder sb_mac_ids = new StringBuilder();
            // Every entry is followed by a comma, including the last, and the list order changes
            // the text.
            foreach (string str in mac_id_list)
            {
                sb_mac_ids.Append(str);
                sb_mac_ids.Append(",");
            }
            string mac_ids = sb_mac_ids.ToString();

            systeminfo.AppendLine("OS-Version: " + os_info);
            systeminfo.AppendLine("Board-ID: " + board_id);
            systeminfo.AppendLine("HD-ID: " + hd_id);
            systeminfo.AppendLine("CPU-ID: " + cpu_id);
            systeminfo.AppendLine("CPU-Architecture: " + sys_info.ProcessorArchitecture.ToString());
            systeminfo.AppendLine("CPU-Level: " + sys_info.ProcessorLevel.ToString());
            systeminfo.AppendLine("Network_MacAdresses: " + mac_ids);

            // Every labelled line goes into the hash in GetSystemHash. A change in any of them,
            // such as a new OS version, changes the response number for the same serial.
            return systeminfo.ToString();
        }

    }
}
