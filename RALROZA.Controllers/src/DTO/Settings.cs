/*
 * Request types that each change one setting, each paired with an empty R response. Most carry the
 * new value as NewValue: enums for font sizes, search engine and language, and booleans for help,
 * gutters, search filtering, TOC linking and the left panel default.
 */
using RALROZA.Common;
using RALROZA.Model.sqlitenet.Configuration;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.DTO
{
    public class SetReaderFontSize
    {
        public FontSizes NewValue { get; set; }
    }

    public class SetReaderFontSizeR { }

    public class SetTOCFontSize
    {
        public FontSizes NewValue { get; set; }
    }

    public class SetTOCFontSizeR { }

    public class SetSearchEngine
    {
        public SearchEngines NewValue { get; set; }
    }

    public class SetSearchEngineR { }

    public class SetLanguageOverride
    {
        public Languages NewValue { get; set; }
    }

    public class SetLanguageOverrideR { }

    public class SetHelpEnabled
    {
        public bool NewValue { get; set; }
    }

    public class SetHelpEnabledR { }

    public class SetContentGuttersEnabled
    {
        public bool NewValue { get; set; }
    }

    public class SetContentGuttersEnabledR { }

    public class SetSearchFilteringEnabled
    {
        public bool NewValue { get; set; }
    }

    public class SetSearchFilteringEnabledR { }

    public class SetTOCLinking
    {
        public bool NewValue { get; set; }
    }

    public class SetTOCLinkingR { }

	/// <summary>
	/// Besides the SettingsTarget value, this sends server and linking site URL overrides as
	/// strings.
	/// </summary>
	public class SetConfigurationOverride
	{
		public SettingsTarget NewValue { get; set; }
		public string ServerUrlOverride { get; set; }
		public string LinkingSiteUrlOverride { get; set; }
	}

	public class SetConfigurationOverrideR { }

	public class SetLeftPanelDefaultOpen
	{
		public bool NewValue { get; set; }
	}

	public class SetLeftPanelDefaultOpenR { }

	/// <summary>
	/// Unlike the single-value setters, this sends a whole AppSettings object at once.
	/// </summary>
	public class SaveSettings
    {
        public AppSettings NewSettings { get; set; }
    }

    public class SaveSettingsR { }
}
