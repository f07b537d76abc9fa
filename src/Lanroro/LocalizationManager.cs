using System.Collections.Generic;
using UnityEngine;

namespace Lanroro
{
	/// <summary>
	/// Texts for the current language from Resources/localization, a JSON object of tables keyed by
	/// the SystemLanguage name: {"Chinese": {"key": "text"}}. A key without a text stands for itself.
	/// </summary>
	public class LocalizationManager : Singleton<LocalizationManager>
	{
		Dictionary<string, object> tables;

		public SystemLanguage currentLanguage
		{
			get { return Application.systemLanguage; }
		}

		/// <summary>
		/// The table is read on first use, since widgets ask for texts in their own Awake.
		/// </summary>
		public string Get(string key)
		{
			if (tables == null)
				tables = Json.Deserialize((Resources.Load("localization", typeof(TextAsset)) as TextAsset).text) as Dictionary<string, object>;

			object table, text;
			if (tables.TryGetValue(currentLanguage.ToString(), out table) && (table as Dictionary<string, object>).TryGetValue(key, out text))
				return (string)text;
			return key;
		}

		public static string Localize(string key)
		{
			return Instance == null ? key : Instance.Get(key);
		}
	}
}
