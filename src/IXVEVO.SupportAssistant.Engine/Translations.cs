namespace IXVEVO.SupportAssistant.Engine
{
    /// <summary>
    /// MainClass: Read HPSF_LOCALIZE_XX.xml;
    /// XX: language option;
    /// Description: Read UI display for the specified language. e.g: tw, en;GetTranslation("footer");
    /// </summary>
    internal static class Translations
    {

        private static string FilePath = IXVEVO.SupportAssistant.Common.Storage.AppFile.GetRootFolderByType(IXVEVO.SupportAssistant.Common.Storage.StorageFileType.General).Path + "\\www\\Translations\\";

        private static bool _xmlLoaded = false;
        private static Windows.Data.Xml.Dom.XmlDocument _xmlDoc;

        /// <summary>
        /// Description: Load XML for the UI display for the specified language
        /// </summary>
        public static void Init()
        {
            if (_xmlLoaded)
            {
                return;
            }
            else
            {
                string xmlPath = FilePath + "\\HPSF_LOCALIZE_" + LanguageInfo.UILanguage + ".xml";

                if(System.IO.File.Exists(xmlPath))
                {
                    string xmlText = System.IO.File.ReadAllText(xmlPath);

                    _xmlDoc = new Windows.Data.Xml.Dom.XmlDocument();
                    _xmlDoc.LoadXml(xmlText);

                    _xmlLoaded = true;
                }
            }
        }

        /// <summary>
        /// Description: Return UI display based on key. e.g: key="footer", return "footer" text; key="GetSPUUpdates", return "get updates" text
        /// </summary>
        public static string GetTranslation(string key)
        {
            try
            {
                Init();

                return _xmlDoc.SelectSingleNode("/LOCALIZATION/" + key)?.InnerText;
            }
            catch
            {
                return null;
            }
        }
    }
}
