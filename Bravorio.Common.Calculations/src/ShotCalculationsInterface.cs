/*
 * Binds the native INT_TransformLMEShot entry point with stdcall, passing the buffer pointer and
 * both doubles by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace Bravorio.Common.Calculations
{
    class ShotCalculationsInterface
    {
        [DllImport("ShotCalculations.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "INT_TransformLMEShot")]
        public static extern int INT_TransformLMEShot(IntPtr pBuffer, ref double xCoordinate, ref double yCoordinate);
    }
}
