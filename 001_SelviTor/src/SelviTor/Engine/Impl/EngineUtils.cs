/*
 * Shared helpers for arithmetic and storage: integer division rounding toward negative or positive
 * infinity, a synchronous runner for nested enumerator routines, damage and defence formulas, and
 * thin wrappers over Unity PlayerPrefs. The methods keep no state of their own; each works only on
 * its arguments and on PlayerPrefs.
 */
using SelviTor.Engine.Config;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelviTor.Utility;

namespace SelviTor.Engine.Impl
{
    internal static class EngineUtils
    {
        /// <summary>
        /// Subtracts the non-negative remainder so the division is exact. Example: for a = -7 and b
        /// = 2, (-7 % 2 + 2) % 2 is 1, so a becomes -8 and the result is -4, where -7 / 2 would
        /// give -3. A b of 0 throws DivideByZeroException.
        /// </summary>
        internal static int FloorDivide(int a, int b)
        {
            //make it go towards negative inifinity
            a -= (a % b + b) % b;
            return a / b;
        }

        /// <summary>
        /// Adds the gap up to the next multiple of b. Example: for a = 7 and b = 2, (-7 % 2 + 2) %
        /// 2 is 1, so a becomes 8 and the result is 4, where 7 / 2 would give 3. Unlike the long
        /// overload, this one is an extension method.
        /// </summary>
        internal static int CeilDivide(this int a, int b)
        {
            //make it go towards positive inifinity
            a += (-a % b + b) % b;
            return a / b;
        }

        internal static long FloorDivide(long a, long b)
        {
            //make it go towards negative inifinity
            a -= (a % b + b) % b;
            return a / b;
        }

        internal static long CeilDivide(long a, long b)
        {
            //make it go towards positive inifinity
            a += (-a % b + b) % b;
            return a / b;
        }
               
        /// <summary>
        /// Runs a routine to its end at once, nested routines included, and then calls then. Whatever
        /// the routine yields is dropped, so it suits routines run for their side effects.
        /// </summary>
        internal static void FinishWith(this IEnumerator routine, Action then)
        {
            // The stack stands in for a call chain: a yielded IEnumerator is pushed and run to its
            // end before the outer routine resumes. A routine that never ends keeps this loop
            // running forever, and an exception from any routine means then is never called.
            var routines = new Stack<IEnumerator>();
            routines.Push(routine);
            while (routines.Count > 0)
            {
                var top = routines.Peek();
                if (!top.MoveNext()) routines.Pop();
                else if (top.Current is IEnumerator) routines.Push((IEnumerator)top.Current);
            }
            then();
        }

        /// <summary>
        /// The cast truncates toward zero: strength 10 with Good gives 13.5 and returns 13, and
        /// with Bad gives 6.5 and returns 6.
        /// </summary>
        internal static int GetDamage(int strength, AbilityEffectiveness effectiveness)
        {           
            return (int)(strength * GetEffectivenessMultiplier(effectiveness));
        }

        /// <summary>
        /// Any value other than Bad, Good or Neutral throws ArgumentException.
        /// </summary>
        internal static float GetEffectivenessMultiplier(AbilityEffectiveness effectiveness)
        {
            switch (effectiveness)
            {
                case AbilityEffectiveness.Bad:
                    return 0.65f;
                case AbilityEffectiveness.Good:
                    return 1.35f;
                case AbilityEffectiveness.Neutral:
                    return 1;
                default: throw new ArgumentException("wha..");
            }
        }

        /// <summary>
        /// armorPenetration is the percentage of defence that is ignored, truncated to a whole
        /// number. Example: strength 50, defence 30 and penetration 50 give pen 15, an effective
        /// defence of 15 and a result of 35. The result is never below 1.
        /// </summary>
        internal static int ApplyDefence(int strength, int defence, int armorPenetration = 0)
        {
            float armorPen = ((float)armorPenetration) / 100;
            float pen = (defence * armorPen);
            int actualDefence = defence - (int)pen;

            strength -= actualDefence;
            return Math.Max(1, strength);
        }

        /// <summary>
        /// Scales strength by the table's DamageTaken percentage, so strength 80 at 75 percent
        /// gives 60; the result is at least 1.
        /// </summary>
        internal static int ApplyPlayerDefence(int strength, int defence,
            Dictionary<int, SelviTor.Engine.Config.PlayerDefenceData> playerDefenceDatas)
        {
            var p = CalculateDefencePercentage(defence, playerDefenceDatas) / 100;
                                                
            strength = (int)(strength * p);

            return Math.Max(1, strength);
        }


        /// <summary>
        /// An exact table key returns its value. Otherwise the value is interpolated between the
        /// nearest keys below and above. For example, with 0 giving 100 and 50 giving 50, a defence
        /// of 25 gives p = 0.5, an amount of 25, and a result of 75. An empty table makes Max
        /// throw.
        /// </summary>
        internal static float CalculateDefencePercentage(int defence, Dictionary<int, PlayerDefenceData> playerDefenceDatas)
        {
            var allDefenceValues = playerDefenceDatas.Keys.ToArray();
                        
            if (allDefenceValues.Any(d => d == defence))
            {
                var defenceValue = allDefenceValues.FirstOrDefault(i => i == defence);
                return playerDefenceDatas[defenceValue].DamageTaken;
            }

            // Despite the names, minDefence ends up as the nearest key above defence and
            // maxDefence as the nearest key below. Starting them at the opposite extremes handles
            // out-of-table input: with keys 0 and 50, a defence of 70 leaves both at 50, and the
            // equality check returns that key's value.
            var minDefence = allDefenceValues.Max();
            var maxDefence = allDefenceValues.Min();

            if (allDefenceValues.Any(ab => ab > defence))
            {
                minDefence = allDefenceValues.Where(i => i > defence).Min();
            }

            if (allDefenceValues.Any(ab => ab < defence))
            {
                maxDefence = allDefenceValues.Where(i => i < defence).Max();
            }

            if (minDefence == maxDefence)
            {
                return playerDefenceDatas[maxDefence].DamageTaken;
            }

            float ddist = minDefence - maxDefence;
            float dist = defence - maxDefence;

            var p = dist / ddist;

            var amount = Math.Abs((playerDefenceDatas[maxDefence].DamageTaken - playerDefenceDatas[minDefence].DamageTaken) * p);

            return playerDefenceDatas[maxDefence].DamageTaken - amount;
        }

        /// <summary>
        /// Values of type int, float or string go to the matching PlayerPrefs setter; any other
        /// type logs an error and saves nothing.
        /// </summary>
        internal static void SaveData<T>(string key, T data) where T : IConvertible, IComparable
        {
            if (typeof(T).IsAssignableFrom(typeof(int)))
            {
                PlayerPrefs.SetInt(key, Convert.ToInt32(data));
            }
            else if (typeof(T).IsAssignableFrom(typeof(float)))
            {
                PlayerPrefs.SetFloat(key, Convert.ToSingle(data));
            }
            else if (typeof(T).IsAssignableFrom(typeof(string)))
            {
                PlayerPrefs.SetString(key, data.ToString());
            }
            else
            {
                SelviTorGame.LogError("Error saving data with key " + key + ", data type " + typeof(T) + " is not valid for saving!");
                return;
            }
        }


        /// <summary>
        /// A missing key reads as an empty string, which ReadDungeonProgression treats as no save.
        /// </summary>
        internal static string LoadString(string key)
        {
            return PlayerPrefs.GetString(key);
        }

        /// <summary>
        /// Also returns defaultValue when the stored string is empty, not only when the key is
        /// missing.
        /// </summary>
        internal static string LoadString(string key, string defaultValue)
        {
            var result = PlayerPrefs.GetString(key, defaultValue);
            if (string.IsNullOrEmpty(result))
            {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// A missing key reads as 0.
        /// </summary>
        internal static int LoadInt(string key)
        {
            return PlayerPrefs.GetInt(key);
        }

        internal static int LoadInt(string key, int defaultValue)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        internal static float LoadFloat(string key)
        {
            return PlayerPrefs.GetFloat(key);
        }

        internal static float LoadFloat(string key, float defaultValue)
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }
    }
}
