/*
 * Turns parsed JSON, the List<object> and Dictionary<string, object> that Json.Deserialize gives,
 * into typed lists and dictionaries and back. Each element passes through a caller's converter,
 * and JsonToInt and JsonToObject are ready-made converters.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanroro
{
	/// <summary>
	/// Converts parsed JSON lists and dictionaries item by item; a null list or dictionary gives null.
	/// </summary>
	public static class SerializeUtils
	{
		public static List<T> DeserializeArray<T>(IList list, Func<object, object> converter)
		{
			if (list == null) return null;
			var result = new List<T>();
			foreach (object item in list) result.Add((T)converter(item));
			return result;
		}

		public static Dictionary<string, T> DeserializeDictionary<T>(IDictionary dict, Func<object, object> converter)
		{
			if (dict == null) return null;
			var result = new Dictionary<string, T>();
			foreach (DictionaryEntry entry in dict) result[(string)entry.Key] = (T)converter(entry.Value);
			return result;
		}

		public static List<object> SerializeArray(IList list, Func<object, object> converter)
		{
			if (list == null) return null;
			var result = new List<object>();
			foreach (object item in list) result.Add(converter(item));
			return result;
		}

		public static object JsonToInt(object obj)
		{
			// The parser gives int or long here, which convert as they are; a double is rounded to
			// even, so 2.5 gives 2.
			return Convert.ToInt32(obj);
		}

		public static object JsonToObject(object obj)
		{
			return obj;
		}
	}
}
