using System;
using System.Linq;
using System.Text;

namespace LanveRex
{
    static class StaticHelpers
    {
        /// <summary>
        /// Reads the input as pairs of hex digits, each pair giving one character code. For example
        /// "4142" gives "AB". An odd trailing digit is ignored, and a null input throws.
        /// </summary>
        public static string HexStringToString(string hexString)
        {
            StringBuilder sb = new StringBuilder();

            // The bound Length - 2 stops before a lone final digit, so a length of 5 converts only
            // two pairs.
            for (int i = 0; i <= hexString.Length - 2; i += 2)
            {
                sb.Append(Convert.ToString(Convert.ToChar(int.Parse(hexString.Substring(i, 2),
                                                                    System.Globalization.NumberStyles.HexNumber))));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes each character's code in uppercase hex with no padding, so codes below 0x10 take
        /// one digit and "\n" gives "A". The result does not always round-trip through
        /// HexStringToString.
        /// </summary>
        public static string StringToHex(string Hexstring)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Hexstring.Length; i++)
            {
                sb.Append(Convert.ToInt32(Hexstring[i]).ToString("X"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces white spaces in 'name' with '_'
        /// </summary>
        /// <param name="name">string</param>
        /// <returns>new string</returns>
        public static string GetNameWithoutSpaces(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                return name.Replace(" ", "_");
            }

            return "";
        }

        /// <summary>
        /// Checks only the shape: five parts of four characters each, split on '-'. The characters
        /// themselves are not checked, so "____-____-____-____-____" passes.
        /// </summary>
        public static bool CheckIsSerial(string serial)
        {
            //Sequenz: XXXX-XXXX-XXXX-XXXX-XXXX
            if (string.IsNullOrEmpty(serial))
                return false;

            //nach '-' aufteilen
            string[] partString = serial.Split('-');

            //muss genau 5 Teile haben
            if (partString.Length != 5)
                return false;
            
            //Jeder ist vier Zeichen lang
            foreach (var part in partString)
            {
                if (part.Length != 4)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Prueft, ob die Zeichenkette 'email' einer gueltigen Email-Adresse entspricht.
        /// </summary>
        /// <param name="email">Die zu pruefende Zeichenkette</param>
        /// <returns>true, wenn email eine gueltige Email-Adresse ist, ansonsten false.</returns>
        public static bool IsEmail(string email)
        {
            string allowchars = "";
            allowchars = "^(([A-Za-z0-9]+_+)|([A-Za-z0-9]+\\-+)|([A-Za-z0-9]+\\.+)|([A-Za-z0-9]+\\++))*[A-Za-z0-9\\.]+@((\\w+\\-+)|(\\w+\\.))*\\w{1,63}\\.[a-zA-Z]{2,6}$";
            System.Text.RegularExpressions.Regex reg1 = new System.Text.RegularExpressions.Regex(allowchars);
            return reg1.IsMatch(email);
        }
    }
}
