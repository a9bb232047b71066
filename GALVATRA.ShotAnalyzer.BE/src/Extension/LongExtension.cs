namespace GALVATRA.ShotAnalyzer.BE.Extension
{
    public static class LongExtension
    {
        /// <summary>
        /// True when bit number bit (0 = least significant) is set: 0x2000.IsBitSet(13) is true.
        /// </summary>
        public static bool IsBitSet(this long value, int bit)
        {
            return (value & (1L << bit)) != 0;
        }
    }
}
