using System;
using System.Linq;

namespace GALVATRA.ShotAnalyzer.BE.Attributes
{
    /// <summary>
    /// The display text of an enum member in one language, e.g.
    /// [LanguageAttr("German", "Luftgewehr 10m")]. A member carries one per language.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class LanguageAttr : Attribute
    {
        public LanguageAttr(string language, string text)
        {
            this.Language = language;
            this.Text = text;
        }

        /// <summary>
        /// The language as Configuration.Language names it ("German", "English").
        /// </summary>
        public string Language { get; private set; }

        public string Text { get; private set; }
    }

    public static class LanguageAttrExtension
    {
        /// <summary>
        /// The text of the member's T attribute for the language; the member name when it has
        /// none for that language.
        /// </summary>
        public static string GetAttributLanguageText<T>(this Enum value, string language) where T : LanguageAttr
        {
            var field = value.GetType().GetField(value.ToString());
            var attr = field == null ? null : field.GetCustomAttributes(typeof(T), false).Cast<T>().FirstOrDefault(a => a.Language == language);
            return attr != null ? attr.Text : value.ToString();
        }
    }
}
