/*
 * Reads fixed-width values from a byte buffer at a caller-given offset, and builds byte arrays
 * from values. Integers are read most significant byte first. Floats are byte-reversed before and
 * after BitConverter, which matches big-endian wire order on a little-endian host. No method
 * checks bounds, so the caller must make sure that startIndex plus the value width fits inside the
 * array.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Bravorio.Common
{
    public class ConvertHelper
    {
        public static byte LowByte(ushort value)
        {
            // For example, 0x1234 gives 0x34 here and 0x12 from HighByte.
            return (byte)(value & (ushort)0x00FF);
        }

        public static byte HighByte(ushort value)
        {
            return (byte)(value >> 8);
        }

        public static String ReadStringASCII(byte[] command, int startIndex)
        {
            List<byte> strBytes = new List<byte>();

            // Stops at the first zero byte or at the end of the array; a startIndex equal to
            // Length gives an empty string.
            for (int i = startIndex; i < command.Length; i++)
            {
                if (command[i] == (byte)0) // On met fin a la string lorsque l'on retrouve une valeur null
                    break;
                strBytes.Add(command[i]);
            }

            return Encoding.ASCII.GetString(strBytes.ToArray());
        }

        public static ushort ToUshort(byte[] command, int startIndex)
        {
            // Bytes 0x12 0x34 give 0x1234.
            return (ushort)((command[startIndex] << 8) + command[startIndex + 1]);
        }

        public static uint ToUint(byte[] command, int startIndex)
        {
            return ((uint)command[startIndex] << 24) +
                   ((uint)command[startIndex + 1] << 16) +
                   ((uint)command[startIndex + 2] << 8) +
                   ((uint)command[startIndex + 3]);
        }

        public static int ToInt(byte[] command, int startIndex)
        {
            // The first byte is shifted as an int, so a leading byte of 0x80 or more gives a
            // negative result in two's complement.
            return (command[startIndex] << 24)
                   + (command[startIndex + 1] << 16)
                   + (command[startIndex + 2] << 8)
                   + (command[startIndex + 3]);
        }

        public static short ToShort(byte[] command, int startIndex)
        {
            // Bytes 0xFF 0xFE sum to 0xFFFE, which the cast turns into -2.
            return (short)((command[startIndex] << 8) + command[startIndex + 1]);
        }

        public static double ToDoubleOfScaledShort(byte[] command, int startIndex, int scalingFactor)
        {
            short value = ToShort(command, startIndex);
            // Bytes 0xFF 0x38 read as -200, and a factor of 10 gives -20.0. A factor of 0 gives
            // infinity or NaN, not an exception.
            return ((double)value / scalingFactor);
        }

        public static double MotorolaToDouble(byte[] command, int startIndex)
        {
            byte[] completeValue = { command[startIndex+3], command[startIndex+2], command[startIndex+1], command[startIndex] };

            return BitConverter.ToSingle(completeValue, 0);
        }

        public static byte[] FloatToMotorola(float value)
        {
            byte[] buff = BitConverter.GetBytes(value);

            // Reverses BitConverter's native byte order so that the most significant byte comes
            // first.
            return new byte[4] { buff[3], buff[2], buff[1], buff[0] };   
        }

        public static byte[] UintToByteArray(uint value)
        {
            byte[] buff = BitConverter.GetBytes(value);

            return new byte[4] { buff[3], buff[2], buff[1], buff[0] }; 
        }
    }
}
