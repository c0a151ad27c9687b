using System.Collections.Generic;

namespace NORSANEX.Manifests.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value for the key, or the type's default when the key is absent.
        /// </summary>
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) => dictionary.TryGetValue(key, out var value) ? value : default;
    }
}
