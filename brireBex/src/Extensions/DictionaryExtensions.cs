using System.Collections.Generic;
using System.Linq;

namespace brireBex.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds entries from the base dictionary to the added dictionary if they do not already exist in the added dictionary.
        /// </summary>
        /// <param name="baseDictionary">The dictionary to add entries from.</param>
        /// <param name="addedDictionary">The dictionary to add entries to.</param>
        /// <typeparam name="TKey">The type of the keys in the dictionaries.</typeparam>
        /// <typeparam name="TValue">The type of the values in the dictionaries.</typeparam>
        /// <returns>The merged dictionary, or null if the base dictionary is null.</returns>
        public static Dictionary<TKey, TValue> Merging<TKey, TValue>(this Dictionary<TKey, TValue> baseDictionary, Dictionary<TKey, TValue> addedDictionary)
        {
            // A null base yields null even when the added dictionary has entries.
            if (baseDictionary == null)
            {
                return null;
            }

            // Returns the same base instance rather than a copy, so changes to the result affect
            // the caller's dictionary.
            if (addedDictionary == null)
            {
                return baseDictionary;
            }

            // On duplicate keys the added dictionary wins, because base entries are only copied
            // for keys it lacks.
            var mergedDictionary = new Dictionary<TKey, TValue>(addedDictionary);

            foreach (var baseEntry in baseDictionary)
            {
                if (!mergedDictionary.ContainsKey(baseEntry.Key))
                {
                    mergedDictionary.Add(baseEntry.Key, baseEntry.Value);
                }
            }

            return mergedDictionary;
        }
        
        /// <summary>
        /// Recursively removes all keys with a null value from the dictionary, including nested arrays and dictionaries.
        /// </summary>
        /// <param name="dictionary">The dictionary to strip null values from.</param>
        public static void StripNulls(this Dictionary<string, object> dictionary)
        {
            // Keys are collected first because removing entries while enumerating the dictionary
            // would throw.
            var keysToRemove = dictionary.Where(pair => pair.Value == null).Select(pair => pair.Key).ToList();
            foreach (var key in keysToRemove)
            {
                dictionary.Remove(key);
            }

            // Only Dictionary<string, object> and List<object> are recursed into; other collection
            // types keep their nulls.
            foreach (var value in dictionary.Values)
            {
                switch (value)
                {
                    case Dictionary<string, object> nestedDictionary:
                        nestedDictionary.StripNulls();
                        break;
                    case List<object> array:
                        array.StripNulls();
                        break;
                }
            }
        }
    }
}
