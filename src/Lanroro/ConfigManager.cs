using LitJson;
using UnityEngine;

namespace Lanroro
{
	/// <summary>
	/// The settings in Resources/config, a JSON object such as {"lite": true}, read once.
	/// </summary>
	public static class ConfigManager
	{
		public class Config
		{
			public bool lite;
		}

		public static Config config = JsonMapper.ToObject<Config>((Resources.Load("config", typeof(TextAsset)) as TextAsset).text);
	}
}
