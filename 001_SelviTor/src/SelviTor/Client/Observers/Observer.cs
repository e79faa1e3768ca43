/*
 * Base observers own an ObjectCache and, optionally, a root Transform, and provide virtual hooks
 * for subscribing to and unsubscribing from events. ObserverContainer keeps a list of observers,
 * subscribes each one as it is registered, and can re-subscribe or unsubscribe all of them
 * together. PlayerObserver scans its root at construction and caches the player-info UI objects
 * under "PlayerInfo." keys. When ClientHandler raises its events, PlayerObserver writes the
 * player's name, level, experience, energy, energy timer and wallet values into those objects.
 * Subscription goes through RegisterDelegates, which runs after construction has filled the cache.
 */
using System;
using System.Collections.Generic;
using SelviTor.Engine;
using SelviTor.UI;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.Client.Observers
{
    public class Observer : IObserver
    {
        public string Id { get; set; }

        protected ObjectCache Cache;
        protected Transform transform;

        public Observer()
        {
            InitObjectCache();
        }
        /// <summary>
        /// The transform is assigned before InitObjectCache, so an override such as
        /// PlayerObserver's can scan it.
        /// </summary>
        public Observer(Transform transform)
        {
            this.transform = transform;
            InitObjectCache();
        }
        /// <summary>
        /// Skips InitObjectCache, so the given cache is used as is and transform stays null.
        /// </summary>
        public Observer(ObjectCache objectCache)
        {
            this.Cache = objectCache;
        }

        /// <summary>
        /// Called from the base constructors, so an override runs before the derived constructor's
        /// body.
        /// </summary>
        protected virtual void InitObjectCache()
        {
            Cache = new ObjectCache();
        }
        protected virtual void Refresh()
        {

        }
        public virtual void RegisterDelegates()
        {

        }
        public virtual void UnregisterDelegates()
        {

        }

        /// <summary>
        /// Unsubscribes through the virtual hook, so subscriptions added by derived classes are
        /// removed as well.
        /// </summary>
        protected void OnDestroy()
        {
            UnregisterDelegates();
        }
    }

    public class MetaObserver : Observer
    {
        public MetaObserver() : base() { }
        public MetaObserver(Transform transform) : base(transform) { }
        public MetaObserver(ObjectCache objectCache) : base(objectCache) { }
    }

    public class ObserverContainer : IObserverContainer
    {

        public ObserverContainer()
        {
            this.observers = new List<IObserver>();
        }

        private List<IObserver> observers { get; set; }
        public List<IObserver> Observers
        {
            get { return observers; }
        }

        /// <summary>
        /// Subscribes as soon as the observer is added. There is no duplicate check, so registering
        /// the same observer twice lists it twice and calls RegisterDelegates twice.
        /// </summary>
        public void RegisterObserver(IObserver observer)
        {
            observers.Add(observer);
            observer.RegisterDelegates();
        }

        /// <summary>
        /// Observers were already subscribed when registered, so calling this without first calling
        /// UnregisterDelegates subscribes them again.
        /// </summary>
        public void RegisterDelegates()
        {
            foreach (var item in Observers)
            {
                item.RegisterDelegates();
            }
        }
        public void UnregisterDelegates()
        {
            foreach (var item in Observers)
            {
                item.UnregisterDelegates();
            }
        }
    }

    public class PlayerObserver : MetaObserver
    {
        public PlayerObserver(Transform transform) : base(transform)
        {
        }
        private ClientHandler clientHandler
        {
            get { return ClientHandler.Instance; }
        }

        /// <summary>
        /// The base call creates the cache before scanning. GetComponentsInChildren with true
        /// includes inactive descendants and the root itself. For example, a child named "Gold" is
        /// stored as "PlayerInfo.Gold", and a second child with the same name makes the add throw.
        /// </summary>
        protected override void InitObjectCache()
        {
            base.InitObjectCache();

            Transform[] transforms = transform.GetComponentsInChildren<Transform>(true);

            foreach (Transform t in transforms)
            {
                Cache.TryAddToCache(t, "Name", "PlayerInfo.");
                Cache.TryAddToCache(t, "Level", "PlayerInfo.");
                Cache.TryAddToCache(t, "ExperienceMeter", "PlayerInfo.");
                Cache.TryAddToCache(t, "Energy", "PlayerInfo.");
                Cache.TryAddToCache(t, "EnergyTimer", "PlayerInfo.");
                Cache.TryAddToCache(t, "Gold", "PlayerInfo.");
                Cache.TryAddToCache(t, "Gems", "PlayerInfo.");
                Cache.TryAddToCache(t, "Honor", "PlayerInfo.");
            }

            GameObject tempObject = Cache.GetCachedObject("PlayerInfo.Name");
            InputField tempField = tempObject.GetComponent<InputField>();

            // If the name object is an editable field, finishing an edit sends the new value to
            // metagame.ChangePlayerName.
            if (tempField != null)
            {
                tempField.onEndEdit.AddListener
                    (
                        (value) =>
                        {
                            clientHandler.metagame.ChangePlayerName(value);
                        }
                    );
            }
        }

        /// <summary>
        /// UnregisterDelegates removes these same subscriptions.
        /// </summary>
        public override void RegisterDelegates()
        {
            base.RegisterDelegates();

            clientHandler.OnPlayerStatRefresh += OnRefreshPlayerStats;
            clientHandler.OnRefreshEnergyTimer += OnRefreshEnergyTimer;
            clientHandler.OnPlayerWalletRefresh += OnPlayerWalletRefresh;
        }

        public override void UnregisterDelegates()
        {
            base.UnregisterDelegates();

            clientHandler.OnPlayerStatRefresh -= OnRefreshPlayerStats;
            clientHandler.OnRefreshEnergyTimer -= OnRefreshEnergyTimer;
            clientHandler.OnPlayerWalletRefresh -= OnPlayerWalletRefresh;
        }

        protected override void Refresh()
        {

        }

        /// <summary>
        /// The name goes into an InputField when one is present, otherwise into a Text. Energy is
        /// shown as current over maximum, for example 7 energy of 10 shows "7/10".
        /// </summary>
        protected virtual void OnRefreshPlayerStats(IPlayer player)
        {
            GameObject tempObject = Cache.GetCachedObject("PlayerInfo.Name");
            InputField tempField = tempObject.GetComponent<InputField>();

            if (tempField != null)
            {
                tempField.text = player.Name;
            }
            else
            {
                tempObject.GetComponent<Text>().text =  player.Name;
            }

            Cache.GetCachedObject("PlayerInfo.Level").GetComponent<Text>().text = Str.Format("{0}", player.Level);
            Cache.GetCachedObject("PlayerInfo.ExperienceMeter").GetComponent<ProgressBar>().SetFillAmount(player.Experience, player.CurrentPlayerProgressionData.ExperienceRequired);
            Cache.GetCachedObject("PlayerInfo.Energy").GetComponent<TextProxy>().Text = Str.Format("{0}/{1}", player.Energy, player.CurrentPlayerProgressionData.MaxEnergy);
        }

        /// <summary>
        /// The last seconds value shown. Starting at -1 forces the first call to write.
        /// </summary>
        int onRefreshEnergyTimer_prevTotalSeconds = -1;
        protected virtual void OnRefreshEnergyTimer(IPlayer player)
        {
            int totalSeconds = player.SecondsToNextEnergyGain;

            // The text, including whether it is blank, changes only when the seconds value
            // changes.
            if (totalSeconds != onRefreshEnergyTimer_prevTotalSeconds)
            {
                onRefreshEnergyTimer_prevTotalSeconds = totalSeconds;

                // For example, 125 seconds gives minutes = 2 and seconds = 5, which displays as
                // "2:05".
                int minutes = Mathf.FloorToInt(totalSeconds / 60f);
                float seconds = Mathf.Round(totalSeconds - minutes * 60);

                string secondsTxt = Str.Format(seconds < 10 ? "0{0}" : "{0}", seconds);

                // The timer is blank once energy reaches the progression data's maximum.
                Cache.GetCachedObject("PlayerInfo.EnergyTimer").GetComponent<Text>().text =
                    player.Energy < player.CurrentPlayerProgressionData.MaxEnergy
                    ? Str.Format("{0}:{1}", minutes, secondsTxt)
                    : string.Empty;
            }
        }
        protected virtual void OnPlayerWalletRefresh(IPlayer player)
        {
            Cache.GetCachedObject("PlayerInfo.Gold").GetComponent<TextProxy>().Text = Str.Format("{0}", player.Gold);
            Cache.GetCachedObject("PlayerInfo.Gems").GetComponent<TextProxy>().Text = Str.Format("{0}", player.Gems);
            Cache.GetCachedObject("PlayerInfo.Honor").GetComponent<TextProxy>().Text = Str.Format("{0}", player.Honor);
        }
    }
}
