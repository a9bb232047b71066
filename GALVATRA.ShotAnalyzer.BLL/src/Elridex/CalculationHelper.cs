/*
 * Converts X/Y axis readings into angles measured around the point (2048, 2048), with Y counted
 * upward, and rotates 2D points by an angle in radians.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    public static class CalculationHelper
    {
        private static float RadianToDegree(float angle)
        {
            return (float)(angle * (180.0 / Math.PI));
        }

        public static float GetCurrentAngleInDegree(int wAxisX, int wAxisY)
        {
            float result = RadianToDegree((float)Math.Atan2(2048 - wAxisY, wAxisX - 2048));
            if (result < 0) result += 360;
            // The result is the angle in degrees minus 270, in the range [-270, 90). For example,
            // x=2048 and y=1048 give 90°, which returns -180.
            return 90 - (360 - result);
        }

        public static float GetCurrentAngle(int wAxisX, int wAxisY)
        {
            return (float)Math.Atan2(2048 - wAxisY, wAxisX - 2048);
        }

        public static float GetCurrentAnglePlus90(int wAxisX, int wAxisY)
        {
            return (float)(Math.Atan2(2048 - wAxisY, wAxisX - 2048) - (Math.PI / 2));
        }

        public static float[] RotatePoint(float[] point, float angle)
        {
            // Counterclockwise rotation; point needs at least two elements and a new array is
            // returned.
            float x = (float)(Math.Cos(angle) * point[0] - Math.Sin(angle) * point[1]);
            float y = (float)(Math.Sin(angle) * point[0] + Math.Cos(angle) * point[1]);
            return new[] { x, y };
        }
    }
}
