/*
 * Turns a raw shot command into an x/y Coordinate by copying its bytes to unmanaged memory and
 * handing that pointer to a native transform. ProcessLMEShot frees the buffer after the call and
 * reports success as a nonzero native result.
 */
using System;
using System.Runtime.InteropServices;

namespace Bravorio.Common.Calculations
{
    public class Coordinate
    {
        private double mX;
        private double mY;

        public Coordinate(double x, double y)
        {
            this.mX = x;
            this.mY = y;
        }

        public double X
        {
            get { return this.mX; }
        }

        public double Y
        {
            get { return this.mY; }
        }

    }

    public static class ShotCalculation
    {
        public static bool ProcessLMEShot(byte[] command, out Coordinate coordinates)
        {
            double xCoordinate = 0;
            double yCoordinate = 0;

            // The native routine receives only a pointer, with no length.
            IntPtr pBuffer = Marshal.AllocCoTaskMem(command.Length);
            Marshal.Copy(command, 0, pBuffer, command.Length);

            int result = ShotCalculationsInterface.INT_TransformLMEShot(pBuffer, ref xCoordinate, ref yCoordinate);

            Marshal.FreeCoTaskMem(pBuffer);

            // The coordinates are built whatever the result, so on failure they may still be zero.
            coordinates = new Coordinate(xCoordinate, yCoordinate);

            return (result != 0);
        }
    }
}
