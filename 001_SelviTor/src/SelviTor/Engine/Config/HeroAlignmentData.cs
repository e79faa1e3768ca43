/*
 * HeroGlobalData, a GlobalData, holds a maximum level for each star count from one to five.
 * HeroAlignmentData holds a name, a type and one float for each hero stat from Health to Berserk.
 */
using System;

namespace SelviTor.Engine.Config {
    public class HeroGlobalData : GlobalData {
        public int OneStarMaxLevel;
        public int TwoStarMaxLevel;
        public int ThreeStarMaxLevel;
        public int FourStarMaxLevel;
        public int FiveStarMaxLevel;
    }
	
    public class HeroAlignmentData {	       
    	public string Name;
    	public string Type;
    	public float Health;
    	public float Attack;
    	public float Defence;
    	public float Recovery;
    	public float ArmorPenetration;
    	public float DrainLife;
    	public float Resistance;
    	public float CounterDamage;
    	public float Gold;
    	public float Berserk;
    }
}
