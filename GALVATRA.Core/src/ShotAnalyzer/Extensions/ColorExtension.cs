namespace GALVATRA.ShotAnalyzer.Core.Extensions
{
    /// <summary>
    /// Conversions between the GDI colours the configuration stores and the WPF colours the views
    /// draw with. Kept apart from StringExtension: a class that names WPF types does not load under
    /// Mono, the string helpers must.
    /// </summary>
    public static class ColorExtension
    {
        public static System.Windows.Media.Color ToWPFColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Drawing.Color ToDrawColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
