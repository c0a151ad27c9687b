using System;
using System.Collections.Generic;
using System.Linq;

namespace Functional
{
    /// <summary>
    /// Map, filter and compact-map over lists, sequences and dictionaries; the compact forms drop
    /// the elements whose transform gives null.
    /// </summary>
    public static class FunctionalExtensions
    {
        public static List<R> Map<T, R>(this List<T> list, Func<T, R> transform)
        {
            return list.Select(transform).ToList();
        }

        public static List<T> Filter<T>(this List<T> list, Func<T, bool> isIncluded)
        {
            return list.Where(isIncluded).ToList();
        }

        public static IEnumerable<R> CompactMap<S, R>(this IEnumerable<S> sequence, Func<S, R?> transform) where R : class
        {
            return sequence.Select(transform).OfType<R>();
        }

        public static IEnumerable<R> CompactMap<K, V, R>(this IDictionary<K, V> dictionary, Func<KeyValuePair<K, V>, R?> transform) where R : struct
        {
            return dictionary.Select(transform).OfType<R>();
        }

        /// <summary>
        /// Keeps the keys whose transformed pair is not null.
        /// </summary>
        public static Dictionary<K, R> CompactMapValues<K, V, R>(this IDictionary<K, V> dictionary, Func<KeyValuePair<K, V>, R?> transform) where R : class
        {
            var result = new Dictionary<K, R>();
            foreach (var pair in dictionary)
            {
                if (transform(pair) is R value)
                {
                    result.Add(pair.Key, value);
                }
            }
            return result;
        }
    }
}
