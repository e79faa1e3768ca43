/*
 * Fills objects from string key–value maps by reflection. GetPublicFields picks a type's public
 * instance fields of type int, bool, float or string and caches them per type. SetupFromSource
 * matches each field to a source key by case-insensitive name with an optional prefix and parses
 * the string into the field's type. InitializeFromSource creates the instance with the
 * parameterless constructor and then runs the same setup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

using SelviTor.Client;

namespace TorvaRio.Util
{
    public static class ReflectionUtil
    {
        static readonly Dictionary<Type, FieldInfo[]> cachedFields = new Dictionary<Type, FieldInfo[]>();
        public static FieldInfo[] GetPublicFields<T>()
        {
            return GetPublicFields(typeof(T));
        }
        public static FieldInfo[] GetPublicFields(Type type)
        {
            FieldInfo[] fields;
            // The lock guards the shared static cache, so concurrent first lookups of a type do
            // not race on the dictionary.
            lock (cachedFields)
            {
                if (!cachedFields.TryGetValue(type, out fields))
                {
                    // Fields of any other type, such as double or an enum, are left out and never
                    // set.
                    fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public)
                        .Where(t => 
                            (t.FieldType == typeof(int) ||
                            t.FieldType == typeof(bool) ||
                            t.FieldType == typeof(float) ||
                            t.FieldType == typeof(string))).ToArray();
                    cachedFields[type] = fields;
                }
            }
            return fields;
        }

        public static T InitializeFromSource<T>(IDictionary<string, string> source, string fieldPrefix = "")
        {
            var instance = Activator.CreateInstance<T>();
            SetupFromSource<T>(instance, source, fieldPrefix);
           return instance;
        }

        public static void SetupFromSource<T>(T instance, IDictionary<string, string> source, string fieldPrefix = "")
        {
            var processedSource = new Dictionary<string, string>();
            foreach (var de in source)
            {
                // Keys are lowercased so matching ignores case; keys that differ only in case
                // collapse into one, and the later one in enumeration order wins.
                processedSource[de.Key.ToLowerInvariant()] = de.Value;
            }

            var fields = ReflectionUtil.GetPublicFields<T>();
            foreach (var field in fields)
            {
                var fieldName = field.Name;
                // With prefix cfg_, the field Speed is looked up under the key cfg_speed.
                if (fieldPrefix != null)
                {
                    fieldName = fieldPrefix + fieldName;
                }

                fieldName = fieldName.ToLowerInvariant();

                try
                {
                    // A field with no matching key keeps the value it already has.
                    if (processedSource.ContainsKey(fieldName)) 
                    {
                        var strVal = processedSource[fieldName];
                        if (field.FieldType == typeof(int))
                        {
                            field.SetValue(instance, int.Parse(strVal));
                        }
                        else if (field.FieldType == typeof(bool))
                        {
                            field.SetValue(instance, bool.Parse(strVal));
                        }
                        else if (field.FieldType == typeof(float))
                        {
                            // A comma is read as a decimal separator: 1,5 becomes 1.5 and parses
                            // to 1.5 under the invariant culture.
                            if (strVal.Contains(","))
                            {
                                strVal = strVal.Replace(",", ".");
                            }

                            field.SetValue(instance, float.Parse(strVal, CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            field.SetValue(instance, strVal);
                        }
                    }
                    
                }
                catch (Exception e)
                {
                    // A parse failure is logged and skipped, so the remaining fields are still set
                    // and this field keeps its prior value.
                    ClientHandler.LogError("Unable to parse value for " + fieldName + " from " + processedSource[fieldName]);
                    ClientHandler.LogException(e);
                }
            }

        }
    }
}
