using System.Collections.Generic;
using System.Linq;

namespace brireBex.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Recursively removes all null elements from the list, including nested dictionaries and lists.
        /// </summary>
        /// <param name="array">The list to strip null values from.</param>
        public static void StripNulls(this List<object> array)
        {
            // Nulls are removed before the loop, so the recursion only visits non-null elements
            // and the list is never resized mid-iteration.
            array.RemoveAll(value => value == null);
            foreach (var value in array)
            {
                switch (value)
                {
                    case Dictionary<string, object> nestedDictionary:
                        nestedDictionary.StripNulls();
                        break;
                    // Lists and dictionaries call each other's StripNulls, so any mix of nesting
                    // is cleaned.
                    case List<object> nestedArray:
                        nestedArray.StripNulls();
                        break;
                }
            }
        }
    }
}
