/*
 * Plain field container that describes one ability's configuration. It holds identity and display
 * strings, effect ids, spell and attack types, damage, heal and token cost, up to four combo hero
 * lists, a status added or removed with a probability and duration, element swaps, stat modifiers,
 * shield and barrier values, and the client animation name. It has no logic of its own; the code
 * that reads it decides what each value means.
 */
namespace SelviTor.Engine.Config {

    public class AbilityData {

        public AbilityDataId Id;
        public string Name;
        public string Description;
        public string IconId;
        public string EffectId;
        public string HitEffectId;
        public SpellType Type;
        public AttackType AttackType;
        public int Damage;
        public int Heal;
        public int TokensNeeded;
        public HeroDataId[] ComboHeroes;
        public HeroDataId[] ComboHeroes2;
        public HeroDataId[] ComboHeroes3;
        public HeroDataId[] ComboHeroes4;
        public ActorStatus StateAdd;
        public ActorStatus StateRemove;
        public int StateProb;
        public int StateDuration;
        public Elements[] ElementSwaps;
        public int Delay;
        public int AtkMod;
        public int DefMod;
        public int RecMod;
        public int StateDamage;
        public int Shield;
        public int Barrier;
        public string BlockClass;
        public bool NewHand;
        /// <summary>
        /// Name of the ability's attack animation in the client; empty when it has none.
        /// </summary>
        public string AnimatorString;
    }
}
