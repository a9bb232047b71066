/*
 * Gives the display name of a discipline from its target type, using the current language
 * provider.
 */
using ShotAnalyzer.BE.Enums;

namespace ShotAnalyzer.BE
{
    public class Disziplin
    {
        /// <summary>
        /// Gibt oder setzt die Scheiben-Art
        /// </summary>
        public Target Scheibenart { get; set; }

        public override string ToString()
        {
            BLL.LanguageProvider lp = BLL.ProviderFactory.Instance.LanguageProvider;
            // Only three target types have localized texts; any other type returns a fixed English
            // fallback.
            if (this.Scheibenart == Target.LuftpistoleOhnePC)
                return lp.GetText("Text306");
            else if (this.Scheibenart == Target.Luftpistole_10m)
                return lp.GetText("Text307");
            else if (this.Scheibenart == Target.Kleinkaliber_50m)
                return lp.GetText("Text308");
            return "not supported disziplin";
        }
    }
}
