/*
 * Lists every declared value of enum T, typed as T. If T is not an enum, Enum.GetValues throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelviTor.Client
{
    public static class EnumUtil
    {
        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
