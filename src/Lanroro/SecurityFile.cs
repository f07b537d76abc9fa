using System;
using System.IO;
using LitJson;
using UnityEngine;

namespace Lanroro
{
	/// <summary>
	/// A saved object in the file of that name under Application.persistentDataPath, kept as the JSON
	/// text of toDict(content) and read back through fromDict; content is a new T when there is no file.
	/// </summary>
	public class SecurityFile<T> where T : new()
	{
		public T content;

		readonly string path;
		readonly Func<object, object> toDict;

		public SecurityFile(string name, Func<object, object> toDict, Func<object, object> fromDict)
		{
			path = Path.Combine(Application.persistentDataPath, name);
			this.toDict = toDict;
			content = File.Exists(path) ? (T)fromDict(Json.Deserialize(File.ReadAllText(path))) : new T();
		}

		public void Save()
		{
			File.WriteAllText(path, Json.Serialize(toDict(content)));
		}
	}

	/// <summary>
	/// The same for a plain serializable class, mapped field by field without converters.
	/// </summary>
	public class FastSecurityFile<T> where T : new()
	{
		public T content;

		readonly string path;

		public FastSecurityFile(string name)
		{
			path = Path.Combine(Application.persistentDataPath, name);
			content = File.Exists(path) ? JsonMapper.ToObject<T>(File.ReadAllText(path)) : new T();
		}

		public void Save()
		{
			File.WriteAllText(path, JsonMapper.ToJson(content));
		}
	}
}
