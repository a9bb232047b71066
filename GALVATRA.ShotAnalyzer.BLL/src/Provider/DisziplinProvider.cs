/*
 * Produces display names for disciplines. GetDisziplinName maps a discipline's target kind to a
 * LanguageProvider text. GetAllDisziplinItems builds one item per DisciplineEnums value and names
 * it from its LanguageAttr attribute in the configured language.
 */
using System;
using System.Collections.Generic;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Attributes;
using GALVATRA.ShotAnalyzer.BE.Enums;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
	public class DisziplinProvider : BaseProvider
	{
		public DisziplinProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, LanguageProvider languageProvider)
			: base(loggerProvider, configurationProvider)
		{
			LanguageProvider = languageProvider;
		}

		private LanguageProvider LanguageProvider { get; set; }

		public string GetDisziplinName(Dicipline disziplin)
		{
			if (disziplin.KindOfTarget == BE.Enums.Target.SpeeddisciplineApSp)
			{
				return LanguageProvider.GetText("Text306");
			}
			else if (disziplin.KindOfTarget == BE.Enums.Target.CenterfireApCf)
			{
				return LanguageProvider.GetText("Text307");
			}
			else if (disziplin.KindOfTarget == BE.Enums.Target.OrgPistol)
			{
				return LanguageProvider.GetText("Text308");
			}
			else if (disziplin.KindOfTarget == BE.Enums.Target.Issfkal300)
			{
                // These two branches pass literal display strings as the text key.
                return LanguageProvider.GetText("ISSF 300m (7,77)");
            }
            else if (disziplin.KindOfTarget == BE.Enums.Target.Bbr300)
            {
                return LanguageProvider.GetText("BBR 300m (7,62)");
            }
            // Target kinds without a branch get this fixed English string rather than a translated
            // text.
            return "not supported disziplin";
		}

		public List<DisziplinItem> GetAllDisziplinItems()
		{
			var items = new List<DisziplinItem>();
			// Enum.GetValues returns values sorted by their underlying numbers, so the list
			// follows that order.
			foreach (DisciplineEnums disziplin in Enum.GetValues(typeof(DisciplineEnums)))
			{
				var item = new DisziplinItem() { Disziplin = disziplin };
				item.Name = GetDisziplinItemName(item);
				items.Add(item);
			}
			return items;
		}

		public string GetDisziplinItemName(DisziplinItem item)
		{
			// Reads the language from the current configuration on every call, so a language
			// change applies to the next names built.
			return item.Disziplin.GetAttributLanguageText<LanguageAttr>(ConfigurationProvider.ActualConfig.Language);
		}
	}
}
