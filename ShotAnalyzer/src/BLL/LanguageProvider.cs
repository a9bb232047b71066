/*
 * Reads text tables for each language from Languages.xml, which sits next to the executing
 * assembly. GetText looks up texts for the configured language. Load must run before GetText
 * because GetText uses the dictionary that Load builds. If the language or the id is unknown,
 * GetText returns the id itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.BLL
{
  public class LanguageProvider
  {
    #region Members
    private Dictionary<String, Dictionary<String, String>> _lanuages;
    #endregion

    #region Methods
    public Boolean Load()
    {
      // Each Load replaces the whole table; a missing file makes the StreamReader throw instead of
      // returning false.
      this._lanuages = new Dictionary<String, Dictionary<String, String>>();
      String path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      
      using (var reader = XmlReader.Create(new StreamReader(Path.Combine(path, "Languages.xml"))))
      {
        XDocument doc = XDocument.Load(reader);

        List<XElement> all = doc.Descendants("Languages").ToList();
        if (all != null && all.Count > 0)
        {
          // Each child of a Languages element that has attributes and children becomes one
          // language, keyed by its Value attribute. Each of its children with a Value attribute
          // adds a text keyed by that element's local name.
          foreach (XElement language in all.Elements()) // Sprachen abfahren
          {
            if (language.HasAttributes && language.HasElements)
            {
              var textDictionary = new Dictionary<String, String>();
              XAttribute languageAttribute = language.Attributes().FirstOrDefault(n => n.Name == "Value");
              if (languageAttribute != null)
              {
                foreach (var textElement in language.Elements())
                {
                  XAttribute valueAttribute = textElement.Attributes().FirstOrDefault(n => n.Name == "Value");
                  if (valueAttribute != null)
                    textDictionary.Add(textElement.Name.LocalName, valueAttribute.Value);
                }
              }
              // A repeated language value, or a repeated text name within one language, makes Add
              // throw, so Load fails.
              this._lanuages.Add(languageAttribute.Value, textDictionary);
            }
          }
        }
      }
      return true;
    }

    public String GetText(String textid)
    {
      var actualLanguage = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Language;
      if (!this._lanuages.ContainsKey(actualLanguage))
        return textid;

      var texts = this._lanuages[actualLanguage];
      if (!texts.ContainsKey(textid))
        return textid;
      var text = texts[textid];
      // The two characters backslash and n in the XML become a real line break, so "A\nB" shows on
      // two lines.
      text = text.Replace("\\n", "\n");

      return text;
    }
    #endregion
  }
}
