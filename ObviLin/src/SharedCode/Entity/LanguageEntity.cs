namespace SharedCode.Entity
{
    /// <summary>
    /// A supported UI language. LanguageNameKey is the string resource of its translated name.
    /// </summary>
    public class LanguageEntity : BaseEntity
    {
        public string ID { get; set; }
        public string LanguageName { get; set; }
        public string LanguageNameTranslated { get; set; }
        public string LanguageNameKey { get; set; }
        public string LocaleID { get; set; }

        public LanguageEntity(string id, string languageName, string languageNameKey, string localeId)
        {
            ID = id;
            LanguageName = languageName;
            LanguageNameKey = languageNameKey;
            LocaleID = localeId;
        }
    }
}
