/*
 * Lets callers enumerate the values stored under a key without first checking whether the key is
 * present.
 */
using System.Collections.Generic;

namespace SelviTor.Client
{
    public static class DictExts
    {
        public static IEnumerable<E> Enumerate<K, E>(this IDictionary<K, List<E>> dict, K key)
        {
            // Fixes L to List<E>, because C# does not infer E from the constraint alone.
            return Enumerate<K, List<E>, E>(dict, key);
        }

        public static IEnumerable<E> Enumerate<K, L, E>(this IDictionary<K, L> dict, K key)
            where L : IEnumerable<E>
        {
            L result;
            if (dict.TryGetValue(key, out result))
            {
                return result;
            }
            else
            {
                // A missing key yields an empty sequence, not null.
                return new E[0];
            }
        }
    }
}
