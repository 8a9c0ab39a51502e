/*
 * Holds app-wide constants and three lookup tables: camera quality presets keyed by ID, interface
 * languages keyed by code, and distance unit labels keyed by unit number.
 */
using System.Collections.Generic;
using SharedCode.Entity;

namespace SharedCode {
	public static class Constant {
		public const string MasterServerAddress = "master.receipts-app.example";
		public const int ImageCahgeExpiryDay = 7;
		public const string QueueName = "com.dalbelia.obvilin";
		public const int DefaultPageLength = 20;
		public const string WalletEmailAddress = "mywallet@receipts-app.example";
		public const int TimerDelay = 600;
		public const int ConnectionTimeout = 30;
		public const double AccuracyThreshold = 50;
		public const double DistanceThreshold = 5000;

		public const int PersonalTransactionDeleteDays = 60;

		public const string GoogleAPIKey_Roads = "";

		/// <summary>
		/// Every preset keeps a 3:4 width-to-height ratio, and Quality and Size fall together from
		/// preset 1 to 3. Size equals 330, 110 and 55 times 1024, while SizeDesc is only a rounded
		/// label. Only preset 3 sets Grayscale, and each key repeats its entry's ID. Name and Desc
		/// are read from Lang once, when the class's static fields initialise.
		/// </summary>
		public static readonly Dictionary<int, CameraQualityEntity> CameraQualityDic = new() {
			{ 1, new CameraQualityEntity() { ID = 1, Name = Lang.CamQuality1_Text, Width = 1080, Height = 1440, Quality = 0.7f, Size = 337920, SizeDesc = "~300KB", Desc = Lang.CamQuality1_DescText } },
			{ 2, new CameraQualityEntity() { ID = 2, Name = Lang.CamQuality2_Text, Width = 780, Height = 1040, Quality = 0.5f, Size = 112640, SizeDesc = "~100KB", Desc = Lang.CamQuality2_DescText } },
			{ 3, new CameraQualityEntity() { ID = 3, Name = Lang.CamQuality3_Text, Width = 720, Height = 960, Quality = 0.3f, Size = 56320, SizeDesc = "~50KB", Desc = Lang.CamQuality3_DescText, Grayscale = true } }
		};
		/// <summary>
		/// Keys match each entry's first constructor argument and include the regional variants
		/// es-419 and fr-CA alongside plain es and fr.
		/// </summary>
		public static readonly Dictionary<string, LanguageEntity> LanguageDic = new() {
			{ "ar", new LanguageEntity("ar", "العربية", "m_476", "ar_SA") },
			{ "cs", new LanguageEntity("cs", "Čeština", "m_478", "cs_CZ") },
			{ "de", new LanguageEntity("de", "Deutsch", "m_485", "de_DE") },
			{ "en", new LanguageEntity("en", "English", "m_480", "en_US") },
			{ "es", new LanguageEntity("es", "Español", "m_481", "es_ES") },
			{ "es-419", new LanguageEntity("es-419", "Español (Latinoamérica)", "m_482", "es_419") },
			{ "fr", new LanguageEntity("fr", "Français", "m_483", "fr_FR") },
			{ "fr-CA", new LanguageEntity("fr-CA", "Français (Canada)", "m_484", "fr_CA") },
			{ "hi", new LanguageEntity("hi", "हिन्दी", "m_486", "hi_IN") },
			{ "it", new LanguageEntity("it", "Italiano", "m_487", "it_IT") },
			{ "ja", new LanguageEntity("ja", "日本語", "m_488", "ja_JP") },
			{ "ko", new LanguageEntity("ko", "한국어", "m_489", "ko_KR") },
			{ "nl", new LanguageEntity("nl", "Nederlands", "m_479", "nl_NL") },
			{ "pt", new LanguageEntity("pt", "Português", "m_490", "pt_BR") },
			{ "zh", new LanguageEntity("zh", "简体中文", "m_477", "zh_Hans") },
		};

		/// <summary>
		/// Key 2 is the value Meter2LocaleDistance checks on Session.DistanceUnit to switch to
		/// miles. Like the camera texts, these labels are read from Lang only once, at static
		/// initialisation.
		/// </summary>
		public static readonly Dictionary<int, string> DistanceUnitDic = new() {
			{ 1, Lang.DistanceUnitMetricLong },
			{ 2, Lang.DistanceUnitImperialLong }
		};
	}
}
