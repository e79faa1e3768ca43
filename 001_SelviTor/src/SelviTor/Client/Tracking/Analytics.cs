/*
 * Sends gameplay analytics events to the Omniata SDK component on the same object. TrackEvent
 * holds events reported before Initialize in eventQueue. Initialize, given the player id, starts
 * the SDK, sends an alias event with the Android advertising and device ids, replays the queue in
 * order and then reports the device model. Each typed Track method builds a string dictionary,
 * most of them add player level and experience through AddPlayerMeta, and all of them hand the
 * dictionary to TrackEvent. One-shot events such as FTUE steps and the first battle in a dungeon
 * room use saved integer flags, so each one fires only once per saved-data store.
 */
using SelviTor.Engine;
using SelviTor.Engine.Impl;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelviTor.Client.Tracking {

    public class Analytics : BaseBehaviour {

        /// <summary>
        /// Set in Awake to the instance that awoke most recently; other code reaches the tracker
        /// through this static.
        /// </summary>
        public static Analytics Instance;

        public enum OmniataApiKeys {
            Dev = 1,
            Beta = 2,
            Production = 3,
        }

        /// <summary>
        /// Selects which entry of keys Initialize passes to the SDK and sends as api_key in the
        /// alias event.
        /// </summary>
        public OmniataApiKeys OmniataApiKey = OmniataApiKeys.Dev;
        private OmniataSDK.Omniata omniata;
        /// <summary>
        /// Stays false until Initialize runs. It decides whether TrackEvent sends at once or
        /// queues, and it gates the resume ping.
        /// </summary>
        private bool omniataInitialized = false;

        private Dictionary<OmniataApiKeys, string> keys = new Dictionary<OmniataApiKeys, string>() {
            { OmniataApiKeys.Dev, "YOUR_OMNIATA_DEV_API_KEY"},
            { OmniataApiKeys.Beta, "YOUR_OMNIATA_BETA_API_KEY"},
            { OmniataApiKeys.Production, "YOUR_OMNIATA_PRODUCTION_API_KEY"},
        };

        /// <summary>
        /// Events reported before Initialize. Initialize replays them in their original order and
        /// then clears the list.
        /// </summary>
        private List<TrackingQueueItem> eventQueue = new List<TrackingQueueItem>();

        public void Awake() {
            Instance = this;
        }

        /// <summary>
        /// On resume (pause false) after initialization, sends the SDK's load event; pausing, or
        /// resuming before init, sends nothing.
        /// </summary>
        private void OnApplicationPause(bool pause) {
            if (!pause && omniataInitialized) {
                omniata.TrackOmLoad();
            }
        }

        /// <summary>
        /// Requires an OmniataSDK.Omniata component on the same object; every later Track call uses
        /// the reference stored here.
        /// </summary>
        public void Initialize(string playerId) {
            omniata = GetComponent<OmniataSDK.Omniata>();
            omniata.appDidLaunch(keys[OmniataApiKey], playerId, "YOUR_OMNIATA_ORG", OmniataSDK.Omniata.LogLevel.Verbose);
            // Set before any tracking, so TrackEvent calls made from this point go straight to the
            // SDK instead of into eventQueue.
            omniataInitialized = true;
            omniata.TrackOmAdvertiserID();
            Dictionary<String, String> parameters = new Dictionary<string, string>();
            parameters.Add("api_key", keys[OmniataApiKey]);
            parameters.Add("uid", playerId);
            // Both id lookups go through Android Java interop, so this path needs the Android
            // player.
            parameters.Add("om_google_aid", GetGoogleAdId());
            parameters.Add("om_android_id", GetAndroidId());
            Track("om_alias", parameters);
            
            // Queued items go through Track directly, in the order they were reported. The list is
            // cleared only after TrackDevice below.
            foreach (var item in eventQueue) {
                Track(item.key, item.parameters);
            }

            TrackDevice();

            eventQueue.Clear();
        }

        /// <summary>
        /// Reads the Settings.Secure android_id through the content resolver of the current Unity
        /// activity.
        /// </summary>
        private String GetAndroidId() {
            AndroidJavaClass actUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject Activity = actUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject contentResolver = Activity.Call<AndroidJavaObject>("getContentResolver");
            AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
            return secure.CallStatic<String>("getString", contentResolver, "android_id");
        }

        /// <summary>
        /// Asks Google Play services' AdvertisingIdClient for the current activity's advertising id
        /// info and returns its id string.
        /// </summary>
        private String GetGoogleAdId() {
            AndroidJavaClass actUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject Activity = actUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass secure = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
            AndroidJavaObject AdvertisingIdClientInfo = secure.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", Activity);
            return AdvertisingIdClientInfo.Call<String>("getId").ToString();
        }

        public void TrackDevice() {
            string deviceName = UnityEngine.SystemInfo.deviceModel;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("device_model", deviceName);
            Track("device_info", parameters);
        }

        /// <summary>
        /// Fires ftue_funnel for a step only the first time. A saved FTUE_&lt;key&gt; flag of 0
        /// means the step is unseen, and it is set to 1 before tracking, so calling TrackFTUE twice
        /// with the same key sends one event.
        /// </summary>
        public void TrackFTUE(string eventKey) {
            if (EngineUtils.LoadInt("FTUE_" + eventKey, 0) == 0) {
                EngineUtils.SaveData("FTUE_" + eventKey, 1);
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ftue_event", eventKey);
                TrackEvent("ftue_funnel", parameters);
            }
        }

        /// <summary>
        /// Entry point for every typed event. Once initialized it sends immediately; before that it
        /// queues the key together with this same dictionary instance, so any later change to the
        /// dictionary shows up when the event is replayed.
        /// </summary>
        public void TrackEvent(string key, Dictionary<string, string> parameters) {
            if (omniataInitialized) {
                Track(key, parameters);
            }
            else {
                eventQueue.Add(new TrackingQueueItem(key, parameters));
            }
        }

        public void TrackBattleStart(DungeonId dungeonId, int roomId, IPlayer player) {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("dungeon_id", dungeonId.ToString());
            data.Add("room_id", roomId.ToString());
            AddPlayerMeta(data, player);
            TrackEvent("battle_start", data);

            // The flag key joins the dungeon's string id and the room, for example room 3 gives
            // dungeon_reached_<id>-3. The first battle in that room also sends the battle_start
            // data again as dungeon_reached.
            if (EngineUtils.LoadInt("dungeon_reached_" + (string)(SelvitorId)dungeonId + "-" + roomId, 0) == 0) {
                EngineUtils.SaveData("dungeon_reached_" + (string)(SelvitorId)dungeonId + "-" + roomId, 1);
                TrackEvent("dungeon_reached", data);
            }
        }

        public void TrackBattleEnd(DungeonId dungeonId, int roomId, bool won, IPlayer player) {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("dungeon_id", dungeonId.ToString());
            data.Add("room_id", roomId.ToString());
            data.Add("won", won ? "true" : "false");
            AddPlayerMeta(data, player);
            TrackEvent("battle_end", data);
        }

        public void TrackFusion(HeroDataId heroId, int count, int sourceLevel, int targetLevel, IPlayer player) {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("hero_id", heroId.ToString());
            data.Add("hero_level_source", sourceLevel.ToString());
            data.Add("hero_level_target", targetLevel.ToString());
            data.Add("sacrifice_count", count.ToString());
            AddPlayerMeta(data, player);
            TrackEvent("fusion_complete", data);
        }

        public void TrackAchievementReached(AchievementDataId achievementDataId, IPlayer player) {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("achievement_id", (string)(SelvitorId)achievementDataId);
            AddPlayerMeta(data, player);
            TrackEvent("achievement_reached", data);
        }

        public void TrackAchievementCollected(AchievementDataId achievementDataId, IPlayer player) {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("achievement_id", (string)(SelvitorId)achievementDataId);
            AddPlayerMeta(data, player);
            TrackEvent("achievement_collected", data);
        }

        public void TrackEvolve(HeroDataId heroId, int stars, IPlayer player) {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("hero_id", heroId.ToString());
            data.Add("hero_stars", stars.ToString());
            AddPlayerMeta(data, player);
            TrackEvent("evolve_complete", data);
        }

        public void TrackSummon(SummonType summonType, bool free, IPlayer player) {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("summon_type", summonType.ToString());
            data.Add("summon_free", free.ToString());
            AddPlayerMeta(data, player);
            TrackEvent("summon", data);
        }

        public void TrackHero(HeroId heroId, HeroSource source, IPlayer player) {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("hero_id", (string)(SelvitorId)heroId);
            data.Add("hero_source", source.ToString());
            AddPlayerMeta(data, player);
            TrackEvent("hero_gained", data);
        }

        /// <summary>
        /// Unlike the other typed events, this one carries no player level or experience.
        /// </summary>
        public void TrackHeroEvent(HeroEvent heroEvent, string action, string label) {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("hero_event", heroEvent.ToString());
            data.Add("action", action);
            data.Add("label", label);
            TrackEvent("hero_event", data);
        }

        /// <summary>
        /// Adds player_level and player_xp; a second call on the same dictionary would throw on the
        /// duplicate keys.
        /// </summary>
        private void AddPlayerMeta(Dictionary<string, string> data, IPlayer player) {
            data.Add("player_level", player.Level.ToString());
            data.Add("player_xp", player.TotalExperience.ToString());
        }

        /// <summary>
        /// Logs the event with every parameter, showing api_key as ***, then passes the key and
        /// parameters to the SDK. It does not check omniataInitialized, so it relies on Initialize
        /// having set omniata.
        /// </summary>
        private void Track(string key, Dictionary<string, string> parameters) {
            string msg = "<color=cyan>Tracking event: </color>" + key;
            foreach (var item in parameters) {
                msg += " " + item.Key + "=" + (item.Key == "api_key" ? "***" : item.Value);
            }
            ClientHandler.Log(msg);
            omniata.TrackOm(key, parameters);
        }

        /// <summary>
        /// A deferred event: the key and the parameter dictionary that TrackEvent received before
        /// initialization.
        /// </summary>
        private class TrackingQueueItem {

            public string key;
            public Dictionary<string, string> parameters;

            public TrackingQueueItem(string key, Dictionary<string, string> parameters) {
                this.key = key;
                this.parameters = parameters;
            }
        }
    }
}
