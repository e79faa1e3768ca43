/*
 * Defines a skip event and step types; Step formats any subclass for logs from its public fields,
 * while SkipEvent and SkipableStep add no data of their own.
 */
using SelviTor.Client.Battle;
using SelviTor.Utility;
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelviTor.Client.Messages
{
    public class SkipEvent : ClientEvent
    {
        public SkipEvent() : base()
        {
            
        }
    }

    public class Step
    {
        public Step()
        {

        }
        /// <summary>
        /// Produces the type name followed by ", name=value" for each public field; enumerable
        /// values other than strings are listed in brackets. A subclass named Move with an int list
        /// Ids holding 1 and 2 prints "Move, Ids=[1, 2]", and an empty list prints [].
        /// </summary>
        public override string ToString()
        {
            var sb = GetType();
            var valueStr = sb.Name;

            foreach (var field in sb.GetFields())
            {
                var value = field.GetValue(this);

                var listValue = value as System.Collections.IEnumerable;
                if (listValue != null && (value is string) == false)
                {
                    string listStr = string.Empty;
                    foreach (var item in listValue)
                    {
                        listStr += Str.Format(", {0}", item);
                    }
                    value = Str.Format("[{0}]", (listStr.Length >= 2) ? listStr.Substring(2) : string.Empty);
                }

                valueStr += Str.Format(", {0}={1}", field.Name, value);
            }
            return valueStr;
        }
    }
    
    public class SkipableStep : Step
    {
        public SkipableStep()
        {

        }
    }

}
