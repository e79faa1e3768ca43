/*
 * Builds the game's configuration tables from named sheets, each supplied by the sheetData
 * function as rows of string cells with a header row first. deserializeSheet and
 * deserializeGlobals first turn the rows into name-to-cell dictionaries. MyConv then creates the
 * target type by reflection and fills each public field whose name matches a key, converting every
 * cell through the Conv overload picked by input and output type. Deserializer caches that
 * overload choice per type pair. Once every sheet is loaded, the constructor expands deck rows
 * into card lists and finally sets IsReady.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelviTor.Engine.Config;
using SelviTor.Utility;

namespace SelviTor.Engine.Impl {
  class SelviTorConfig {
    /// <summary>
    /// Set only as the last statement of the constructor, after every sheet and both card lists are
    /// built.
    /// </summary>
    internal bool IsReady { get; private set; }

    /// <summary>
    /// Each table maps a row's first cell, converted to the key type, to the object built from that
    /// whole row; a later row with the same key replaces the earlier one.
    /// </summary>
    internal Dictionary<WorldDataId, WorldData> worlds;
    internal Dictionary<AreaDataId, AreaData> areas;
    internal Dictionary<DungeonId, DungeonData> dungeons;
    internal Dictionary<RoomDataId, RoomData> rooms;
    internal Dictionary<HeroDataId, HeroData> heroes;
    internal Dictionary<MonsterDataId, MonsterData> monsters;
    internal Dictionary<AbilityDataId, AbilityData> abilities;
    internal Dictionary<ItemDataId, ItemData> items;
    internal Dictionary<SkillDataId, SkillData> skills;
    internal Dictionary<TraitDataId, TraitData> traits;
    internal Dictionary<EvolveCostTrackDataId, EvolveCostTrackData> evolveTracks;
    internal Dictionary<DeckDataId, DeckData> deckdata;
    /// <summary>
    /// One card per copy: a deck row whose Count is 3 contributes three identical cards, in the
    /// order the deck table yields its values.
    /// </summary>
    internal List<Card> cards;
    /// <summary>
    /// Built from the tutorial globals' deck id list, so its order and any repeated ids carry
    /// straight into the card list.
    /// </summary>
    internal List<Card> tutorialCards;
    /// <summary>
    /// Int-keyed tables get their key by parsing the first cell with ParseInt, so an id cell of
    /// "12" becomes key 12.
    /// </summary>
    internal Dictionary<int, PlayerLevelProgressionData> playerLevelProgression;
    internal Dictionary<int, HeroLevelProgressionData> heroLevelProgression;
    internal Dictionary<NotificationDataId, NotificationData> notifications;
    internal Dictionary<int, HeroSellTrackData> heroSellTracks;
    internal Dictionary<HeroCustomSellTrackDataId, HeroCustomSellTrackData> heroCustomSellTracks;
    internal Dictionary<ShopDataId, ShopData> shop;
    internal Dictionary<SummonDataId, SummonData> summon;
    internal Dictionary<SummonPoolDataId, SummonPoolData> summonPools;
    internal Dictionary<LootChanceDataId, LootChanceData> lootChances;
    internal Dictionary<RuneDataId, RuneData> runes;
    internal Dictionary<RuneRarity, RuneGlobalData> runeGlobals;
    internal Dictionary<RuneType, RuneProgressData> runeProgressDatas;
    internal Dictionary<RuneType, RuneSecondaryProgressData> runeSecondaryProgressDatas;
    internal Dictionary<RuneSetDataId, RuneSetData> runeSets;
    internal Dictionary<HeroAlignmentDataId, HeroAlignmentData> heroAlignmentDatas;
    internal Dictionary<int, PlayerDefenceData> playerDefenceDatas;
    /// <summary>
    /// Keyed by the first cell as a plain string plus two element names, each parsed with
    /// Enum.Parse.
    /// </summary>
    internal Dict3<string, Elements, Elements, AbilityEffectiveness> effectivenessDatas;
    internal Dictionary<TutorialSlideDataId, TutorialSlideData> tutorialSlideDatas;
    internal Dictionary<AchievementDataId, AchievementData> achievements;
    internal Dictionary<EventDataId, EventData> events;
    internal Dictionary<InfoDataId, InfoData> infos;
    internal Dictionary<TipDataId, TipData> tips;
    /// <summary>
    /// These objects come from key/value sheets through deserializeGlobals rather than from one row
    /// per entry.
    /// </summary>
    internal Globals globals;
    internal TutorialGlobals tutorialGlobals;
    internal HeroGlobalData heroGlobals;
    internal RewardChestData rewardChestDatas;


    /// <summary>
    /// Converts values between types by finding a method named Conv on the converter's type, keyed
    /// by input and output type, and invoking it by reflection.
    /// </summary>
    class Deserializer {
      readonly object converter;
      /// <summary>
      /// Maps an (input type, output type) pair to the Conv overload found for it, so the
      /// reflection lookup runs only once per pair.
      /// </summary>
      Dict2<Type, Type, Mhelp> methcache = new Dict2<Type, Type, Mhelp>();

      /// <summary>
      /// Used by subclasses that declare their Conv overloads on themselves, as MyConv does.
      /// </summary>
      protected Deserializer() {
        this.converter = this;
      }
      public Deserializer(object converter) {
        this.converter = converter;
      }

      /// <summary>
      /// Holds the resolved method together with an argument array that is reused on every call for
      /// this type pair.
      /// </summary>
      class Mhelp {
        public MethodInfo info;
        public object[] parms;
      }
      /// <summary>
      /// Looks first for Conv(input, out output) and then for Conv(input, Type, out output),
      /// invokes the one found, and returns whatever the method wrote into its out slot.
      /// </summary>
      public object Read(Type inType, object inObj, Type outType) {
        var t = converter.GetType();
        Mhelp mh;
        try {
          if (!methcache.TryGetValue(inType, outType, out mh)) {
            // The cache entry is stored before the lookup finishes, so later calls for the same
            // pair reuse this Mhelp without searching again.
            methcache[inType, outType] = mh = new Mhelp();
            mh.info = t.GetMethod("Conv", new Type[] { inType, outType.MakeByRefType() });
            // The binder takes an enum's out parameter for the int one, so the two-argument form
            // only counts with the exact output type; enums then get their own converter below.
            if (mh.info != null && mh.info.GetParameters()[1].ParameterType != outType.MakeByRefType()) mh.info = null;
            mh.parms = new object[2];
            // The three-argument form has no exact-type check, so a broader out parameter such as
            // Array, IEnumerable or an enum can serve the requested type; the Type argument passes
            // the exact target in.
            if (mh.info == null) {
              mh.info = t.GetMethod("Conv", new Type[] { inType, typeof(Type), outType.MakeByRefType() });
              mh.parms = new object[3];
              if (mh.info == null) {
                SelviTorGame.LogError("meth not found " + inObj + " -> " + outType);
              }
            }
          }
        } catch {
          SelviTorGame.LogError("error while converting " + inType + "->" + outType);
          SelviTorGame.LogError("obj:" + inObj);
          throw;
        }
        // An out argument comes back through its slot in the argument array, so the result is read
        // from index 1 or 2 right after Invoke.
        if (mh.parms.Length == 2) {
          mh.parms[0] = inObj;
          mh.parms[1] = null;
          mh.info.Invoke(this, mh.parms);
          return mh.parms[1];
        } else {
          mh.parms[0] = inObj;
          mh.parms[1] = outType;
          mh.parms[2] = null;
          mh.info.Invoke(this, mh.parms);
          return mh.parms[2];
        }
      }
      public T Read<S, T>(S inObj) {
        return (T)this.Read(typeof(S), inObj, typeof(T));
      }
      /// <summary>
      /// Dispatches on the runtime type of inObj, so passing null throws from GetType before any
      /// lookup happens.
      /// </summary>
      public T Read<T>(object inObj) {
        return (T)this.Read(inObj.GetType(), inObj, typeof(T));
      }
    }

    /// <summary>
    /// Supplies the actual conversions: string cells to primitives, arrays, enums and ids; ids to
    /// rows already loaded in cfg; and header dictionaries to data objects.
    /// </summary>
    class MyConv : Deserializer {
      public SelviTorConfig cfg;

      public void Conv(string s, out string o) { o = s; }
      public void Conv(string s, out int o) { o = ParseInt(s); }
      public void Conv(string s, out float o) { o = ParseFloat(s); }
      /// <summary>
      /// Case-sensitive: only "TRUE" is true, "FALSE" or an empty cell is false, and anything else,
      /// including "true", throws.
      /// </summary>
      public void Conv(string s, out bool o) {
        if (s == "TRUE") o = true;
        else if (s == "FALSE" || s.Length == 0) o = false;
        else throw new ArgumentException("boolean neither TRUE nor FALSE");
      }
      /// <summary>
      /// Reached for generic enumerable targets; the element type is the first generic argument,
      /// and each comma-separated part is converted on its own through Read.
      /// </summary>
      public void Conv(string s, Type t, out System.Collections.IEnumerable o) {
        var et = t.GetGenericArguments()[0];
        o = ParseArray(s, et, item => Read(typeof(string), item, et));
      }
      /// <summary>
      /// Same splitting as the enumerable overload, but the element type comes from the array type
      /// itself; an empty cell yields a zero-length array.
      /// </summary>
      public void Conv(string s, Type t, out Array o) {
        var et = t.GetElementType();
        o = ParseArray(s, et, item => Read(typeof(string), item, et));
      }
      /// <summary>
      /// Each enum target gets its own overload, and every one of them delegates to ParseFlags with
      /// the exact enum type.
      /// </summary>
      public void Conv(string s, Type t, out TutorialStage o) { o = (TutorialStage)ParseFlags(t, s); }
      public void Conv(string s, Type t, out SpeechBubbleAnchor o) { o = (SpeechBubbleAnchor)ParseFlags(t, s); }
      public void Conv(string s, Type t, out TutorialSlideActivationType o) { o = (TutorialSlideActivationType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out HighlightAreaAnchor o) { o = (HighlightAreaAnchor)ParseFlags(t, s); }
      public void Conv(string s, Type t, out DialogueCharacter o) { o = (DialogueCharacter)ParseFlags(t, s); }
      public void Conv(string s, Type t, out DialogueCharacterExpression o) { o = (DialogueCharacterExpression)ParseFlags(t, s); }
      public void Conv(string s, Type t, out ItemType o) { o = (ItemType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out FriendStatus o) { o = (FriendStatus)ParseFlags(t, s); }
      public void Conv(string s, Type t, out SpecialSkills o) { o = (SpecialSkills)ParseFlags(t, s); }
      public void Conv(string s, Type t, out Elements o) { o = (Elements)ParseFlags(t, s); }
      public void Conv(string s, Type t, out AbilityEffectiveness o) { o = (AbilityEffectiveness)ParseFlags(t, s); }
      public void Conv(string s, Type t, out SpellType o) { o = (SpellType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out AttackType o) { o = (AttackType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out SummonType o) { o = (SummonType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out RoomType o) { o = (RoomType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out MonsterType o) { o = (MonsterType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out RewardType o) { o = (RewardType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out RuneType o) { o = (RuneType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out RuneRarity o) { o = (RuneRarity)ParseFlags(t, s); }
      public void Conv(string s, Type t, out RuneShardType o) { o = (RuneShardType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out HeroRarity o) { o = (HeroRarity)ParseFlags(t, s); }
      public void Conv(string s, Type t, out ActorStatus o) { o = (ActorStatus)ParseFlags(t, s); }
      public void Conv(string s, Type t, out NotificationPosition o) { o = (NotificationPosition)ParseFlags(t, s); }
      public void Conv(string s, Type t, out NotificationType o) { o = (NotificationType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out NotificationHideSetting o) { o = (NotificationHideSetting)ParseFlags(t, s); }
      public void Conv(string s, Type t, out Client.ScreenType o) { o = (Client.ScreenType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out AchievementType o) { o = (AchievementType)ParseFlags(t, s); }
      public void Conv(string s, Type t, out EventButtonLayout o) { o = (EventButtonLayout)ParseFlags(t, s); }
      public void Conv(string s, Type t, out InfoPosition o) { o = (InfoPosition)ParseFlags(t, s); }
      public void Conv(string s, Type t, out Traits o) { o = (Traits)ParseFlags(t, s); }
      /// <summary>
      /// Builds an id of type t from the cell through t's static explicit conversion from string,
      /// falling back to its implicit conversion if there is no explicit one.
      /// </summary>
      public void Conv(string s, Type t, out SelvitorId o) { o = (SelvitorId)(t.GetMethod("op_Explicit", new Type[] { typeof(string) }) ?? t.GetMethod("op_Implicit", new Type[] { typeof(string) })).Invoke(null, new object[] { s }); }
      /// <summary>
      /// Resolves an id into the row already loaded in cfg; the table has to be filled before this
      /// is called. A missing key is logged and then the indexer throws KeyNotFoundException, so
      /// loading stops instead of yielding null.
      /// </summary>
      public void Conv(DungeonId s, out DungeonData o) {
        if (!cfg.dungeons.TryGetValue(s, out o)) {
          SelviTorGame.LogWarning("Dungeon Data '" + (string)(SelvitorId)s + "' couldn't be found!");
          o = cfg.dungeons[s];
        }
      }
      public void Conv(WorldDataId s, out WorldData o) {
        if (!cfg.worlds.TryGetValue(s, out o)) {
          SelviTorGame.LogWarning("World Data '" + (string)(SelvitorId)s + "' couldn't be found!");
          o = cfg.worlds[s];
        }
      }
      public void Conv(AreaDataId s, out AreaData o) {
        if (!cfg.areas.TryGetValue(s, out o)) {
          SelviTorGame.LogWarning("Area Data '" + (string)(SelvitorId)s + "' couldn't be found!");
          o = cfg.areas[s];
        }
      }
      public void Conv(MonsterDataId s, out MonsterData o) { if (!cfg.monsters.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Monster Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.monsters[s]; } }
      public void Conv(AbilityDataId s, out AbilityData o) { if (!cfg.abilities.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Ability Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.abilities[s]; } }
      public void Conv(RoomDataId s, out RoomData o) {
        if (!cfg.rooms.TryGetValue(s, out o)) {
          SelviTorGame.LogWarning("Room Data '" + (string)(SelvitorId)s + "' couldn't be found!");
          o = cfg.rooms[s];
        }
      }
      public void Conv(SkillDataId s, out SkillData o) { if (!cfg.skills.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Skill Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.skills[s]; } }
      public void Conv(TraitDataId s, out TraitData o) { if (!cfg.traits.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Trait Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.traits[s]; } }
      public void Conv(EvolveCostTrackDataId s, out EvolveCostTrackData o) { if (!cfg.evolveTracks.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Evolve Cost Track Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.evolveTracks[s]; } }
      public void Conv(NotificationDataId s, out NotificationData o) { if (!cfg.notifications.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Notification Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.notifications[s]; } }
      public void Conv(ShopDataId s, out ShopData o) { if (!cfg.shop.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Shop Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.shop[s]; } }
      public void Conv(SummonDataId s, out SummonData o) { if (!cfg.summon.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Summon Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.summon[s]; } }
      public void Conv(SummonPoolDataId s, out SummonPoolData o) { if (!cfg.summonPools.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Summon Pool Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.summonPools[s]; } }
      public void Conv(LootChanceDataId s, out LootChanceData o) { if (!cfg.lootChances.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Loot Chance Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.lootChances[s]; } }
      public void Conv(RuneDataId s, out RuneData o) { if (!cfg.runes.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Rune Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.runes[s]; } }
      /// <summary>
      /// These tables are keyed by enum, so the warning prints the enum name directly instead of
      /// converting through SelvitorId.
      /// </summary>
      public void Conv(RuneRarity s, out RuneGlobalData o) { if (!cfg.runeGlobals.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Rune Global Data '" + s + "' couldn't be found!"); o = cfg.runeGlobals[s]; } }
      public void Conv(RuneType s, out RuneProgressData o) { if (!cfg.runeProgressDatas.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Rune Progress Data '" + s + "' couldn't be found!"); o = cfg.runeProgressDatas[s]; } }
      public void Conv(RuneType s, out RuneSecondaryProgressData o) { if (!cfg.runeSecondaryProgressDatas.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Rune Secondary Progress Data '" + s + "' couldn't be found!"); o = cfg.runeSecondaryProgressDatas[s]; } }
      public void Conv(RuneSetDataId s, out RuneSetData o) { if (!cfg.runeSets.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Rune Set Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.runeSets[s]; } }
      /// <summary>
      /// Keyed by a plain int, so the warning prints the number itself.
      /// </summary>
      public void Conv(int s, out PlayerDefenceData o) { if (!cfg.playerDefenceDatas.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Player Defence Data '" + s + "' couldn't be found!"); o = cfg.playerDefenceDatas[s]; } }
      public void Conv(HeroAlignmentDataId s, out HeroAlignmentData o) { if (!cfg.heroAlignmentDatas.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Hero Alignment Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.heroAlignmentDatas[s]; } }
      public void Conv(TutorialSlideDataId s, out TutorialSlideData o) { if (!cfg.tutorialSlideDatas.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Tutorial Slide Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.tutorialSlideDatas[s]; } }
      public void Conv(AchievementDataId s, out AchievementData o) { if (!cfg.achievements.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Achievement Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.achievements[s]; } }
      public void Conv(EventDataId s, out EventData o) { if (!cfg.events.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Event Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.events[s]; } }
      public void Conv(InfoDataId s, out InfoData o) { if (!cfg.infos.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Info Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.infos[s]; } }
      public void Conv(TipDataId s, out TipData o) { if (!cfg.tips.TryGetValue(s, out o)) { SelviTorGame.LogWarning("Tip Data '" + (string)(SelvitorId)s + "' couldn't be found!"); o = cfg.tips[s]; } }

      /// <summary>
      /// Reached by Read&lt;T&gt; on a header dictionary; t is the requested type, which needs a
      /// public parameterless constructor for Activator.CreateInstance.
      /// </summary>
      public void Conv(Dictionary<string, string> d, Type t, out object o) {
        o = Activator.CreateInstance(t);
        foreach (var fi in o.GetType().GetFields()) {
          // A field with no matching header keeps its default value, and a header with no matching
          // public field is ignored.
          if (d.ContainsKey(fi.Name)) {
            // Every cell is read as a string and converted to the field's declared type, which can
            // recurse into array, enum or id conversions.
            var c = Read(typeof(string), d[fi.Name], fi.FieldType);
            fi.SetValue(o, c);
          }
        }
      }
    }

    /// <summary>
    /// Splits on commas without trimming, so "1,,2" gives three parts and the empty middle part
    /// goes to the element converter unchanged; null or empty input gives an empty array of t.
    /// </summary>
    static Array ParseArray(string str, Type t, Func<string, object> parseOne) {
      if (string.IsNullOrEmpty(str)) return Array.CreateInstance(t, 0);
      var sa = str.Split(',');
      var arr = Array.CreateInstance(t, sa.Length);
      for (int i = 0; i < sa.Length; i++) {
        arr.SetValue(parseOne(sa[i]), i);
      }
      return arr;
    }

    /// <summary>
    /// Typed form of the same split, collecting results in a list before copying them to an array.
    /// </summary>
    static T[] ParseArray<T>(string str, Func<string, T> parseOne) {
      if (string.IsNullOrEmpty(str)) return new T[0];
      var sa = str.Split(',');
      List<T> arr = new List<T>();
      for (int i = 0; i < sa.Length; i++) {
        arr.Add(parseOne(sa[i]));
      }
      return arr.ToArray();
    }
    /// <summary>
    /// Enum.Parse is case-sensitive by default and throws on a name the enum doesn't define.
    /// </summary>
    static T ParseEnum<T>(string str) {
      return (T)Enum.Parse(typeof(T), str);
    }
    /// <summary>
    /// An empty cell produces no parts, so the result is the enum's zero value; otherwise the
    /// parsed values are ORed into one int and converted back to t.
    /// </summary>
    static object ParseFlags(Type t, string str) {
      var parts = ParseArray(str, s => (int)Enum.Parse(t, str));
      int flag = 0;
      foreach (var f in parts) {
        flag |= f;
      }
      return Enum.ToObject(t, flag);
    }
    static T ParseFlags<T>(string str) {
      return (T)ParseFlags(typeof(T), str);
    }
    /// <summary>
    /// Only an exact empty string maps to 0; any other text goes to Str.ToInt.
    /// </summary>
    static int ParseInt(string s) { return s == string.Empty ? 0 : Str.ToInt(s); }
    static float ParseFloat(string s) { return s == string.Empty ? 0 : Str.ToFloat(s); }

    /// <summary>
    /// Loads every sheet in a fixed order using one shared converter. Any failed lookup or
    /// conversion throws out of the constructor, so no partly built config is returned.
    /// </summary>
    internal SelviTorConfig(Func<string, IEnumerable<IEnumerable<string>>> sheetData) {
      // The converter needs cfg so that its id-to-data overloads can reach the tables as they are
      // filled.
      var conv = new MyConv { cfg = this };
      // Globals
      {
        // Each of these sheets is a list of name/value pairs that fills one object rather than a
        // table.
        globals = deserializeGlobals<Globals>(sheetData("Globals"), conv);
      }
      // TutorialGlobals
      {
        tutorialGlobals = deserializeGlobals<TutorialGlobals>(sheetData("TutorialGlobals"), conv);
      }
      // HeroGlobals
      {
        heroGlobals = deserializeGlobals<HeroGlobalData>(sheetData("HeroGlobalData"), conv);
      }
      // DeckData
      {
        // Loaded early because both card lists below are built from these deck rows.
        deckdata = deserializeSheet<DeckDataId, DeckData>(sheetData("DeckData"), conv);
      }
      // MonsterData
      {
        monsters = deserializeSheet<MonsterDataId, MonsterData>(sheetData("MonsterData"), conv);
      }
      // AbilityData
      {
        abilities = deserializeSheet<AbilityDataId, AbilityData>(sheetData("AbilityData"), conv);
      }
      // SkillData
      {
        skills = deserializeSheet<SkillDataId, SkillData>(sheetData("SkillData"), conv);
      }
      // TraitData
      {
        traits = deserializeSheet<TraitDataId, TraitData>(sheetData("TraitData"), conv);
      }
      // EvolveCostTrackData
      {
        evolveTracks = deserializeSheet<EvolveCostTrackDataId, EvolveCostTrackData>(sheetData("EvolveCostTrackData"), conv);
      }
      // RoomData
      {
        rooms = deserializeSheet<RoomDataId, RoomData>(sheetData("RoomData"), conv);
      }
      // HeroData
      {
        heroes = deserializeSheet<HeroDataId, HeroData>(sheetData("HeroData"), conv);
      }
      // DungeonData
      {
        dungeons = deserializeSheet<DungeonId, DungeonData>(sheetData("DungeonData"), conv);
      }
      // WorldData
      {
        worlds = deserializeSheet<WorldDataId, WorldData>(sheetData("WorldData"), conv);
      }
      // AreaData
      {
        areas = deserializeSheet<AreaDataId, AreaData>(sheetData("AreaData"), conv);
      }
      // ItemData
      {
        items = deserializeSheet<ItemDataId, ItemData>(sheetData("ItemData"), conv);
      }
      {
        runes = deserializeSheet<RuneDataId, RuneData>(sheetData("RuneData"), conv);
      }
      {
        runeGlobals = deserializeSheet<RuneRarity, RuneGlobalData>(sheetData("RuneGlobalData"), conv);
      }
      {
        runeProgressDatas = deserializeSheet<RuneType, RuneProgressData>(sheetData("RuneProgressData"), conv);
      }
      {
        runeSecondaryProgressDatas = deserializeSheet<RuneType, RuneSecondaryProgressData>(sheetData("RuneSecondaryProgressData"), conv);
      }
      {
        runeSets = deserializeSheet<RuneSetDataId, RuneSetData>(sheetData("RuneSetData"), conv);
      }
      {
        playerLevelProgression = deserializeSheet<int, PlayerLevelProgressionData>(sheetData("PlayerLevelProgressionData"), conv);
      }
      {
        heroLevelProgression = deserializeSheet<int, HeroLevelProgressionData>(sheetData("HeroLevelProgressionData"), conv);
      }
      {
        notifications = deserializeSheet<NotificationDataId, NotificationData>(sheetData("NotificationData"), conv);
      }
      {
        heroSellTracks = deserializeSheet<int, HeroSellTrackData>(sheetData("HeroSellTrackData"), conv);
      }
      {
        heroCustomSellTracks = deserializeSheet<HeroCustomSellTrackDataId, HeroCustomSellTrackData>(sheetData("HeroCustomSellTrackData"), conv);
      }
      {
        shop = deserializeSheet<ShopDataId, ShopData>(sheetData("ShopData"), conv);
      }
      {
        summon = deserializeSheet<SummonDataId, SummonData>(sheetData("SummonData"), conv);
      }
      {
        summonPools = deserializeSheet<SummonPoolDataId, SummonPoolData>(sheetData("SummonPoolData"), conv);
      }
      {
        lootChances = deserializeSheet<LootChanceDataId, LootChanceData>(sheetData("LootChanceData"), conv);
      }
      {
        // A key/value sheet like the globals above, giving one object instead of a table.
        rewardChestDatas = deserializeGlobals<RewardChestData>(sheetData("RewardChestData"), conv);
      }
      {
        playerDefenceDatas = deserializeSheet<int, PlayerDefenceData>(sheetData("PlayerDefenceData"), conv);
      }
      {
        heroAlignmentDatas = deserializeSheet<HeroAlignmentDataId, HeroAlignmentData>(sheetData("HeroAlignmentData"), conv);
      }
      {
        tutorialSlideDatas = deserializeSheet<TutorialSlideDataId, TutorialSlideData>(sheetData("TutorialSlideData"), conv);
      }
      {
        achievements = deserializeSheet<AchievementDataId, AchievementData>(sheetData("AchievementData"), conv);
      }
      {
        events = deserializeSheet<EventDataId, EventData>(sheetData("EventData"), conv);
      }
      {
        infos = deserializeSheet<InfoDataId, InfoData>(sheetData("InfoData"), conv);
      }
      {
        tips = deserializeSheet<TipDataId, TipData>(sheetData("TipData"), conv);
      }
      {
        // Columns are positional here: the header row is skipped, then cell 0 is the string key,
        // cells 1 and 2 are element names and cell 3 is an effectiveness name.
        effectivenessDatas = new Dict3<string, Elements, Elements, AbilityEffectiveness>();
        foreach (var row in sheetData("EffectivenessData").Skip(1)) {
          var arr = row.ToArray();
          // A row with fewer than four cells makes the index throw, and an unknown enum name makes
          // Enum.Parse throw.
          effectivenessDatas[arr[0], ParseEnum<Elements>(arr[1]), ParseEnum<Elements>(arr[2])] = ParseEnum<AbilityEffectiveness>(arr[3]);
        }
      }
      cards = new List<Card>();
      foreach (var deck in deckdata.Values) {
        // A Count of zero or less adds no cards for that deck row.
        for (int i = 0; i < deck.Count; i++) {
          cards.Add(new Card(deck.Value, deck.AltValue, deck.Elements, deck.Label, deck.AltLabel));
        }
      }
      tutorialCards = new List<Card>();
      foreach (var d2 in tutorialGlobals.TutorialDeck) {
        // The dictionary indexer throws KeyNotFoundException if the tutorial deck lists an id that
        // the DeckData sheet lacks.
        var deck = deckdata[d2];
        tutorialCards.Add(new Card(deck.Value, deck.AltValue, deck.Elements, deck.Label, deck.AltLabel));
      }
      IsReady = true;
    }

    /// <summary>
    /// The first row gives the column names. Each later row becomes a name-to-cell dictionary that
    /// is converted to T and stored under the row's first cell, converted to I.
    /// </summary>
    Dictionary<I, T> deserializeSheet<I, T>(IEnumerable<IEnumerable<string>> rows, Deserializer ds) {
      // rows is enumerated more than once, by First here and by the loop below, so the source has
      // to yield the same rows each time.
      var hdrs = rows.First();
      var r = new Dictionary<I, T>();
      var ht = new Dictionary<string, string>();
      foreach (var row in rows) {
        // The header row is recognised by reference comparison with the object that First
        // returned.
        if (row == hdrs) continue;
        var firstTwo = row.First();
        // Rows whose first cell is empty are skipped, which drops blank spacer rows.
        if (firstTwo == string.Empty) continue;
        ht.Clear();
        var e = row.GetEnumerator();
        // The row enumerator advances once per header, even for unnamed columns, so the cells stay
        // aligned; headers "Id","","Hp" with cells "a","x","10" give {Id:a, Hp:10}.
        foreach (var h in hdrs) {
          e.MoveNext();
          if (h == string.Empty) continue;
          // The first column's header is also kept as a key, so a field with that name receives
          // the id text too.
          ht[h] = e.Current;
        }
        // The same dictionary is cleared and refilled for each row; the object is built from it
        // here, before the next row is read.
        var t = ds.Read<T>(ht);
        if (firstTwo != string.Empty)
          r[ds.Read<string, I>(firstTwo)] = t;
      }
      return r;
    }

    /// <summary>
    /// Reads a two-column sheet: cell 0 is the field name and cell 1 its value, after skipping the
    /// header row. All pairs are gathered and converted to T at once.
    /// </summary>
    T deserializeGlobals<T>(IEnumerable<IEnumerable<string>> rows, Deserializer ds) where T : GlobalData {
      var hdrs = rows.First();
      var ht = new Dictionary<string, string>();
      foreach (var row in rows) {
        if (row == hdrs) continue;
        var arr = row.ToArray();
        // Rows with an empty name are skipped; if a name appears twice, the later value wins.
        if (arr[0] == string.Empty) continue;
        ht[arr[0]] = arr[1];
      }
      var t = ds.Read<T>(ht);
      return t;
    }
  }
}
