/*
 * Extension methods that use a dictionary of lists as a one-to-many map, appending a value under a
 * key, removing one value from a key's list, or dropping whole keys.
 */
using System.Collections.Generic;

namespace Utilities
{
	public static class DictionaryExtensions
	{
		public static void AddValue<TKey, TValue>(this Dictionary<TKey, List<TValue>> dictionary, TKey key, TValue value)
		{
			// A missing key gets a fresh list, so the first AddValue for a key creates its entry.
			List<TValue> values = dictionary.ContainsKey(key) ? dictionary[key] : new List<TValue>();
			values.Add(value);
			dictionary[key] = values;
		}

		public static void RemoveValue<TKey, TValue>(this Dictionary<TKey, List<TValue>> dictionary, TKey key, TValue value)
		{
			// The key must already exist, because the indexer throws KeyNotFoundException
			// otherwise; a list emptied here stays in the dictionary.
			List<TValue> values = dictionary[key];
			values.Remove(value);
		}

		public static void RemoveMultiple<TKey, TValue>(this Dictionary<TKey, List<TValue>> dictionary, IEnumerable<TKey> keysToRemove)
		{
			foreach (TKey key in keysToRemove)
			{
				dictionary.Remove(key);
			}
		}
	}
}
