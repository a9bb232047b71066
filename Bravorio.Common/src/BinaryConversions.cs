/*
 * Splits the string at single spaces and parses each piece as a hexadecimal byte, so "0A FF 1"
 * gives { 0x0A, 0xFF, 0x01 }.
 */
using System;

namespace Bravorio.Common
{
    public class BinaryConversions
    {
        public static byte[] HexStringToBytes(string hex)
        {
            string [] foundStrings = hex.Split(' ');
            int len = foundStrings.Length;
            byte[] bytes = new byte[len];

            for (int i = 0; i < len; i++ )
            {
                bytes[i] = Convert.ToByte(foundStrings[i], 16);
            }

            return bytes;
        }
    }
}
