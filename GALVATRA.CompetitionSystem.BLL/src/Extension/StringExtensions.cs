/*
 * String helpers for three jobs: checking e-mail format, producing MD5 hex digests of text or
 * files, and salted PBKDF2 hashing of passwords. HashString writes a self-describing byte layout
 * and VerifyHashedString reads it back, so the two must change together. Byte 0 is the format
 * marker. Bytes 1 to 12 hold the PRF, the iteration count and the salt length as big-endian 32-bit
 * values, written and read by WriteNetworkByteOrder and ReadNetworkByteOrder. The salt and then
 * the derived subkey follow.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Cryptography.KeyDerivation;
using System.Text.RegularExpressions;

namespace GALVATRA.CompetitionSystem.BLL.Extension
{
	public static class StringExtensions
    {
        private static readonly Regex regex = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" 
                                                   + @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" 
                                                   + @".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$", 
                                                    RegexOptions.CultureInvariant | RegexOptions.Singleline);

        /// <summary>
        /// A null input makes Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        public static bool IsValidEmailFormat(this string emailInput)
        {
            return regex.IsMatch(emailInput);
        }
        public static string GetMD5Hash(this string text)
		{
			using (MD5 md5Hash = MD5.Create())
			{
              // Encoding.Unicode hashes the UTF-16LE bytes, so the digest differs from an MD5 of
              // the UTF-8 text. SoapHexBinary renders the 16-byte digest as 32 hex digits.
              byte[] data = md5Hash.ComputeHash(Encoding.Unicode.GetBytes(text));
              var hash = new SoapHexBinary(data);
              return hash.ToString();
			}
		}

		public static string GetMD5HashFromFile(this string filename)
		{
			using (MD5 md5 = MD5.Create())
			{
				// Reads the entire file into memory before hashing.
				var file = File.ReadAllBytes(filename);
				byte[] data = md5.ComputeHash(file);
				var hash = new SoapHexBinary(data);
				return hash.ToString();
			}
		}

        /// <summary>
        /// Each call draws a fresh 16-byte salt, so the same password hashes to a different string
        /// every time; check passwords with VerifyHashedString, never by comparing outputs. Worked
        /// size: 1 + 12 + 16 + 32 = 61 bytes, which Base64 encodes as 84 characters.
        /// </summary>
        public static string HashString(this string password)
        {
            KeyDerivationPrf Pbkdf2Prf = KeyDerivationPrf.HMACSHA256;
            RandomNumberGenerator RngCsp = RandomNumberGenerator.Create();

            // Produce a version 1 text hash.
            byte[] salt = new byte[128 / 8];
            RngCsp.GetBytes(salt);
            // The PRF, the iteration count and the salt length are all stored in the header. A
            // hash made with a different count or PRF still verifies, because VerifyHashedString
            // reads those values back from the header.
            byte[] subkey = KeyDerivation.Pbkdf2(password, salt, Pbkdf2Prf, 10000, 256 / 8);

            byte[] outputBytes = new byte[1 + 12 + salt.Length + subkey.Length];
            outputBytes[0] = 0x01; // PBKDF2 + Aspnet Identity 
            WriteNetworkByteOrder(outputBytes, 1, (uint)Pbkdf2Prf);
            WriteNetworkByteOrder(outputBytes, 5, (uint)10000);
            WriteNetworkByteOrder(outputBytes, 9, (uint)salt.Length);
            Buffer.BlockCopy(salt, 0, outputBytes, 13, salt.Length); 
            Buffer.BlockCopy(subkey, 0, outputBytes, 13 + salt.Length, subkey.Length);
            return Convert.ToBase64String(outputBytes);
        }
        /// <summary>
        /// Reads the header written by HashString and recomputes PBKDF2 over providedPassword with
        /// the stored PRF, iteration count and salt. The expected subkey is whatever follows the
        /// salt, provided it is at least 16 bytes long. Input that is not Base64 throws
        /// FormatException. An array shorter than 13 bytes, or a salt length running past the end,
        /// throws instead of returning false.
        /// </summary>
        public static bool VerifyHashedString(this string hashedPassword, string providedPassword)
        {
            byte[] decodedHashedPassword = Convert.FromBase64String(hashedPassword);

            // Wrong version
            if (decodedHashedPassword[0] != 0x01)
                return false;

            // Read header information
            KeyDerivationPrf Pbkdf2Prf = (KeyDerivationPrf)ReadNetworkByteOrder(decodedHashedPassword, 1);
            int iterCount = (int)ReadNetworkByteOrder(decodedHashedPassword, 5);
            int saltLength = (int)ReadNetworkByteOrder(decodedHashedPassword, 9);

            // Salt must be at least 16 bytes
            if (saltLength < 128 / 8)
            {
                return false;
            }
            byte[] salt = new byte[saltLength];
            Buffer.BlockCopy(decodedHashedPassword, 13, salt, 0, salt.Length);

            // Worked example: a 61-byte HashString output gives 61 - 13 - 16 = 32 subkey bytes.
            int subkeyLength = decodedHashedPassword.Length - 13 - salt.Length;
            if (subkeyLength < 128 / 8)
            {
                return false;
            }
            byte[] expectedSubkey = new byte[subkeyLength];
            Buffer.BlockCopy(decodedHashedPassword, 13 + salt.Length, expectedSubkey, 0, expectedSubkey.Length);

            // Hash the incoming password and verify it
            byte[] actualSubkey = KeyDerivation.Pbkdf2(providedPassword, salt, Pbkdf2Prf, iterCount, subkeyLength);
            return actualSubkey.SequenceEqual(expectedSubkey);
        }

        /// <summary>
        /// BitConverter gives "0A-FF" for the bytes 0x0A and 0xFF; removing the hyphens gives
        /// "0AFF".
        /// </summary>
        public static string ByteArrayToString(this byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", "");
        }

        /// <summary>
        /// Big-endian, most significant byte first. For example, 10000 (0x00002710) is stored as 00
        /// 00 27 10 starting at the offset.
        /// </summary>
        private static void WriteNetworkByteOrder(byte[] buffer, int offset, uint value)
        {
            buffer[offset + 0] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)(value >> 0);
        }

        /// <summary>
        /// Inverse of WriteNetworkByteOrder. The bytes 00 00 27 10 read back as 10000.
        /// </summary>
        private static uint ReadNetworkByteOrder(byte[] buffer, int offset)
        {
            return ((uint)(buffer[offset + 0]) << 24)
                | ((uint)(buffer[offset + 1]) << 16)
                | ((uint)(buffer[offset + 2]) << 8)
                | ((uint)(buffer[offset + 3]));
        }
    }
}
