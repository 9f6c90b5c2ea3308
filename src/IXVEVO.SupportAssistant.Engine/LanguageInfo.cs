namespace IXVEVO.SupportAssistant.Engine
{
    /// <summary>
    /// The UI language code that names the translation file, e.g. "en" for HPSF_LOCALIZE_en.xml.
    /// </summary>
    public static class LanguageInfo
    {
        public static string UILanguage { get; set; } = "en";
    }
}
