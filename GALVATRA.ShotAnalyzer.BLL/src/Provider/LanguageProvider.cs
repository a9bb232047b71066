/*
 * Loads localized texts from Languages.xml once, at construction, into a map from each language's
 * Value attribute to its own map from text id to text. GetText then looks up an id under the
 * language named in the current configuration, and returns the id itself whenever no translation
 * can be found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using GALVATRA.ShotAnalyzer.BE;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
	/// <summary>
	/// Class LanguageProvider
	/// </summary>
	/// <seealso cref="BaseProvider" />
	public class LanguageProvider : BaseProvider
	{
		/// <summary>
		/// The lanuages
		/// </summary>
		Dictionary<string, Dictionary<string, string>> _lanuages;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="LanguageProvider"/> class.
		/// </summary>
		/// <param name="loggerProvider">The logger provider.</param>
		/// <param name="configurationProvider">The configuration provider.</param>
		public LanguageProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) : base(loggerProvider, configurationProvider)
		{
			// Loading runs in the constructor, so a missing or malformed Languages.xml makes
			// construction throw.
			Load();
		}

		/// <summary>
		/// Loads this instance.
		/// </summary>
		/// <returns>System.Boolean.</returns>
		private bool Load()
		{
			_lanuages = new Dictionary<string, Dictionary<string, string>>();
			string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Languages.xml");
			// Candidates are tried in order: the executing assembly's folder, then two folders
			// under Program Files (x86). The last candidate is opened without an existence check.
			if (!System.IO.File.Exists(path))
			{
				path = System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), "CalneLin\\ShotAnalyzer");
				path = System.IO.Path.Combine(path, "Languages.xml");
			}
			if (!System.IO.File.Exists(path))
			{
				path = System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), "CalneLin\\ShotAnalyzerBETA");
				path = System.IO.Path.Combine(path, "Languages.xml");
			}			
			using (XmlReader reader = XmlReader.Create(new System.IO.StreamReader(path)))
			{
				List<System.Xml.Linq.XElement> langs = System.Xml.Linq.XDocument.Load(reader).Descendants("Languages").ToList();
				if (langs != null && langs.Count() > 0)
				{
					// Each child of a Languages element is one language. Each of its child
					// elements is one text, keyed by the element's local name.
					foreach (System.Xml.Linq.XElement lang in langs.Elements())
					{
						// Language elements with no attributes or no child elements are skipped.
						if (lang.HasAttributes && lang.HasElements)
						{
							Dictionary<string, string> text = new Dictionary<string, string>();
							System.Xml.Linq.XAttribute valueAttr = lang.Attributes().FirstOrDefault(n => n.Name == "Value");
							if (valueAttr != null)
							{
								foreach (System.Xml.Linq.XElement textElement in lang.Elements())
								{
									System.Xml.Linq.XAttribute valueTextAttr = textElement.Attributes().FirstOrDefault(n => n.Name == "Value");
									if (valueTextAttr != null)
									{
										// Dictionary.Add throws if a text id appears twice within
										// one language.
										text.Add(textElement.Name.LocalName, valueTextAttr.Value);
									}
								}
							}
							// A repeated language Value makes Add throw, which aborts the load.
							_lanuages.Add(valueAttr.Value, text);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Gets the text.
		/// </summary>
		/// <param name="textid">The textid.</param>
		/// <returns>System.String.</returns>
		public string GetText(string textid)
		{
			if (ConfigurationProvider == null || ConfigurationProvider.ActualConfig == null)
			{
				return textid;
			}
			string actualLanguage = ConfigurationProvider.ActualConfig.Language;
			if(_lanuages == null || !_lanuages.ContainsKey(actualLanguage))
			{
				return textid;
			}
			Dictionary<string, string> lang = _lanuages[actualLanguage];
			if(!lang.ContainsKey(textid))
			{
				return textid;
			}
			// A two-character backslash-n in the XML value becomes a real line break, so "A\nB" is
			// returned on two lines.
			return lang[textid].Replace(@"\n", "\n");
		}
	}
}
