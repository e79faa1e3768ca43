/*
 * Runs the settings screen: it reads the two mute flags from saved data, applies them to the audio
 * mixer and to the button icons, and wires every settings button. The buttons cover closing,
 * credits, a feedback mail, the sound toggles, restarting or leaving the current dungeon, and
 * exiting the game. Init stores the MetaClient before PostInit because most properties reach the
 * engine through it. The sfxMuted and musicMuted fields are the in-memory copy of the saved keys,
 * and each mute call rewrites both keys.
 */
using SelviTor.Engine;
using SelviTor.Engine.Impl;
using SelviTor.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelviTor.Client
{
    public class SettingsClient : ClientBase
    {
        #region Fields
        /// <summary>
        /// Assigned in Init; clientHandler, gameEngine and metagame dereference it directly, so
        /// they need Init to have run first.
        /// </summary>
        private MetaClient metaClient;

        /// <summary>
        /// Must expose the parameters "SFXVolume" and "MusicVolume", which are the only ones this
        /// class sets.
        /// </summary>
        public AudioMixer MainAudioMixer;
        
        /// <summary>
        /// Both flags start unmuted and are overwritten by LoadSettings during PostInit.
        /// </summary>
        bool sfxMuted = false;
        bool musicMuted = false;
        #endregion

        #region Properties
        private ClientHandler clientHandler
        {
            get { return metaClient.ClientHandler; }
        }

        private ScreenHandler screenHandler
        {
            // Falls back to the ClientHandler singleton while metaClient is still null, so screen
            // lookups work even before Init assigns it.
            get { return metaClient != null ? clientHandler.ScreenHandler : ClientHandler.Instance.ScreenHandler; }
        }

        private IGame gameEngine
        {
            get { return clientHandler.GameEngine; }
        }

        private IMetagame metagame
        {
            get { return gameEngine.Metagame; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The order matters: base.Init runs first, then metaClient is stored, and only then does
        /// PostInit run, because PostInit reaches the screen handler and saved settings through it.
        /// </summary>
        public IEnumerator Init(MetaClient metaClient)
        {
            yield return Coroutines.Start(base.Init());
            this.metaClient = metaClient;
            yield return Coroutines.Start(PostInit());
        }

        protected override IEnumerator PostInit()
        {
            yield return Coroutines.Start(base.PostInit());

            // LoadSettings sets the flags and the mixer, and the two Mute calls re-apply the same
            // values so the Muted/Unmuted icons match; each call also saves both keys again.
            LoadSettings();
            // MuteSFX looks up "SoundSettings.SFXButton" in ObjectCache, so the cache must already
            // hold that entry at this point.
            MuteSFX(sfxMuted);
            MuteMusic(musicMuted);

            screenHandler.AddInitializationRoutine(ScreenType.Settings, SettingsInitializationRoutine());
            yield return null;
        }

        protected override IEnumerator RefreshObjectCache()
        {
            yield return Coroutines.Start(base.RefreshObjectCache());

            UIScreen screen = screenHandler.GetScreen(ScreenType.Settings);
            ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();

            // Editor path: outside play mode the scene is not rebuilt, so the serialized cache is
            // used; a missing cache, or in play mode an empty one, forces a fresh walk of the
            // hierarchy.
            if (oCI == null || (Application.isPlaying && oCI.IsCacheEmpty))
                yield return Coroutines.Start(RefreshSettingsObjectCache());
            else
                DeserializeCache(oCI.SerializedCache);

            #region Callback listeners
            screen.AddEnableCallback(new Action[] { ()=> 
            {}}, false);
            #endregion

            #region Button Listeners
            //General
            Button button = ObjectCache.GetCachedObject("CloseButton").GetComponent<Button>();
            // Closing goes through SetBackListener rather than a plain onClick, and the "Close"
            // trigger is sent to the Animator on the parent of Content, not on Content itself.
            clientHandler.SetBackListener(button, 150, () =>
            {
                ObjectCache.GetCachedObject("Content").transform.parent.GetComponent<Animator>().SetTrigger("Close");
            });

            button = ObjectCache.GetCachedObject("Info.CreditsButton").GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                // The "OpenCredits" trigger is paired with the "CloseCredits" trigger on the same
                // Animator, sent by the credits close button below.
                ObjectCache.GetCachedObject("Content").GetComponent<Animator>().SetTrigger("OpenCredits");
            });

            button = ObjectCache.GetCachedObject("Info.FeedbackButton").GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                SendEmail();
            });

            //Credits
            button = ObjectCache.GetCachedObject("Credits.CloseCreditsButton").GetComponent<Button>();
            clientHandler.SetBackListener(button, 250, () =>
            {
                ObjectCache.GetCachedObject("Content").GetComponent<Animator>().SetTrigger("CloseCredits");
            });

            //Sound Settings
            button = ObjectCache.GetCachedObject("SoundSettings.MusicButton").GetComponentInChildren<Button>(true);
            button.onClick.AddListener(() =>
            {
                ToggleMusic();
            });

            button = ObjectCache.GetCachedObject("SoundSettings.SFXButton").GetComponentInChildren<Button>(true);
            button.onClick.AddListener(() =>
            {
                ToggleSFX();
            });

            //Dungeon Info
            button = ObjectCache.GetCachedObject("DungeonInfo.RestartButton").GetComponentInChildren<Button>(true);
            button.onClick.AddListener(() =>
            {
                // Both values are formatted to strings for the notification text; for example, an
                // EnergyCost of 5 becomes "5".
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("EnergyCost", Str.Format("{0}", metagame.CurrentDungeonData.EnergyCost));
                param.Add("CurrentEnergy", Str.Format("{0}", metagame.Player.Energy));                
                clientHandler.SendNotification((NotificationDataId)"Dungeon.Restart", null, new UnityAction[]
                {
                    new UnityAction(() => { 
                        // The restart happens only inside the notification's action, not when the
                        // button is clicked.
                        gameEngine.RestartDungeon();
                        }),
                }, param);
            });

            button = ObjectCache.GetCachedObject("DungeonInfo.HomeButton").GetComponentInChildren<Button>(true);
            button.onClick.AddListener(() =>
            {
                // The first action gives up the dungeon and goes to the main menu; the second only
                // logs and leaves the dungeon running.
                clientHandler.SendNotification((NotificationDataId)"GivingUpDungeon", null, new UnityAction[]
                {
                    new UnityAction(() => {
                        gameEngine.GiveUpDungeon(ScreenType.MainMenu);
                        }),
                    new UnityAction( () => {
                        ClientHandler.Log("Yay, you are not a pussy!");
                        }),
                }, null);
            });

            button = ObjectCache.GetCachedObject("DungeonInfo.MapButton").GetComponentInChildren<Button>(true);
            button.onClick.AddListener(() =>
            {                
                // Same confirmation as the home button, except that giving up leads to the Map
                // screen.
                clientHandler.SendNotification((NotificationDataId)"GivingUpDungeon", null, new UnityAction[]
                {
                    new UnityAction(() => {
                        gameEngine.GiveUpDungeon(ScreenType.Map);
                        }),
                    new UnityAction( () => {
                        ClientHandler.Log("Yay, you are not a pussy!");
                        }),
                }, null);
            });

            // The main exit button and the in-dungeon exit button both call ExitGame, so both save
            // the player before quitting.
            button = ObjectCache.GetCachedObject("ExitButton").GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                ExitGame();
            });
            
            button = ObjectCache.GetCachedObject("DungeonInfo.DungeonExitButton").GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                ExitGame();
            });
            #endregion
        }

        protected override void AddButtonListeners()
        {                        
        }

        private IEnumerator SettingsInitializationRoutine()
        {            
            yield break;
        }
        #endregion

        #region Cache
        /// <summary>
        /// Walks every Transform under the Settings screen, inactive ones included, and tries each
        /// name against it. Keys are the prefix plus the name: "DungeonInfo." + "RestartButton"
        /// gives "DungeonInfo.RestartButton", the key RefreshObjectCache looks up, while the empty
        /// prefix keeps plain keys such as "CloseButton".
        /// </summary>
        public IEnumerator RefreshSettingsObjectCache()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.Settings);
            Transform screenTransform = screen.transform;
            Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);

            foreach (Transform t in transforms)
            {
                //General stuff
                cache.TryAddToCache(t, "Content", string.Empty);
                cache.TryAddToCache(t, "CloseButton", string.Empty);
                cache.TryAddToCache(t, "DungeonPanel", string.Empty);
                cache.TryAddToCache(t, "ExitPanel", string.Empty);
                cache.TryAddToCache(t, "ExitButton", string.Empty);
                cache.TryAddToCache(t, "CreditsPanel", string.Empty);
                cache.TryAddToCache(t, "CloseCreditsButton", "Credits.");
                cache.TryAddToCache(t, "DungeonName", "DungeonInfo.");
                cache.TryAddToCache(t, "RoomNumber", "DungeonInfo.");
                cache.TryAddToCache(t, "RestartButton", "DungeonInfo.");
                cache.TryAddToCache(t, "HomeButton", "DungeonInfo.");
                
                cache.TryAddToCache(t, "MapButton", "DungeonInfo.");
                cache.TryAddToCache(t, "DungeonExitPanel", "DungeonInfo.");
                cache.TryAddToCache(t, "DungeonExitButton", "DungeonInfo.");
                cache.TryAddToCache(t, "MusicButton", "SoundSettings.");
                cache.TryAddToCache(t, "SFXButton", "SoundSettings.");

                cache.TryAddToCache(t, "CreditsButton", "Info.");
                cache.TryAddToCache(t, "HelpButton", "Info.");
                cache.TryAddToCache(t, "FeedbackButton", "Info.");                

                // In play mode the walk may pause while the frame rate is low, which spreads the
                // work over several frames; in the editor it runs in one pass.
                if (Application.isPlaying)
                    yield return Coroutines.WaitIfLowFrameRate();
            }           
        }
        #endregion

        #region Settings
        public void LoadSettings()
        {
            // A missing key reads as 0, so the default is unmuted; only a stored 1 counts as muted
            // and any other value means unmuted.
            sfxMuted = EngineUtils.LoadInt("Settings.MuteSFX", 0) == 1 ? true : false;
            musicMuted = EngineUtils.LoadInt("Settings.MuteMusic", 0) == 1 ? true : false;

            // The mixer gets -80 when muted and 0 when not; MuteSFX and MuteMusic use the same two
            // values.
            MainAudioMixer.SetFloat("SFXVolume", sfxMuted ? -80 : 0);
            MainAudioMixer.SetFloat("MusicVolume", musicMuted ? -80 : 0);
        }

        public void SaveSettings()
        {
            // Always writes both keys, so a change to either flag also re-saves the other one.
            EngineUtils.SaveData("Settings.MuteSFX", sfxMuted ? 1 : 0);
            EngineUtils.SaveData("Settings.MuteMusic", musicMuted ? 1 : 0);
        }

        public void ToggleSFX()
        {
            // Goes through MuteSFX so that the icons, the mixer, the flag and the saved data
            // change together.
            MuteSFX(!sfxMuted);
        }

        public void MuteSFX(bool mute)
        {
            Transform sfxButtonTransform = ObjectCache.GetCachedObject("SoundSettings.SFXButton").transform;
            // Exactly one of the "Unmuted" and "Muted" children stays active, matching the new
            // state.
            sfxButtonTransform.FindRecursiveBreadthFirst("Unmuted").gameObject.SetActive(!mute);
            sfxButtonTransform.FindRecursiveBreadthFirst("Muted").gameObject.SetActive(mute);

            MainAudioMixer.SetFloat("SFXVolume", mute ? -80 : 0);
            // The flag is set before SaveSettings because SaveSettings reads the fields, not the
            // argument.
            sfxMuted = mute;
            SaveSettings();
        }

        public void ToggleMusic()
        {
            // Goes through MuteMusic so that the icons, the mixer, the flag and the saved data
            // change together.
            MuteMusic(!musicMuted);
        }

        public void MuteMusic(bool mute)
        {
            Transform musicButtonTransform = ObjectCache.GetCachedObject("SoundSettings.MusicButton").transform;
            musicButtonTransform.FindRecursiveBreadthFirst("Unmuted").gameObject.SetActive(!mute);
            musicButtonTransform.FindRecursiveBreadthFirst("Muted").gameObject.SetActive(mute);

            MainAudioMixer.SetFloat("MusicVolume", mute ? -80 : 0);
            // The flag is set before SaveSettings because SaveSettings reads the fields, not the
            // argument.
            musicMuted = mute;
            SaveSettings();
        }

        public void ExitGame()
        {
            ClientHandler.Log("Save and exit");
            // The player is saved before Application.Quit, which Unity ignores in the editor, so
            // the save still happens there.
            metagame.Player.SavePlayer();
            Application.Quit();
        }

        public void SendEmail()
        {
            string email = "feedback@studio.example";
            string subject = MyEscapeURL("BattleJack Feedback");
            string body = MyEscapeURL("");
            // Builds a mailto URL with an escaped subject and an empty escaped body, then hands it
            // to the platform to open.
            Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
        }

        public string MyEscapeURL(string url)
        {
            // EscapeURL turns spaces into "+", which a mail client shows literally, so they become
            // %20: "a b" gives "a+b" and then "a%20b".
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        public void RefreshDungeonInfo(string dungeonName, string roomNumber)
        {
            ObjectCache.GetCachedObject("DungeonInfo.DungeonName").GetComponent<Text>().text = dungeonName;
            ObjectCache.GetCachedObject("DungeonInfo.RoomNumber").GetComponent<Text>().text = roomNumber;

            TutorialStage tutorialStage = gameEngine.GetTutorialStage;
            // The Map and Home buttons appear only when the tutorial stage is Finished or
            // SecondDungeon; every other stage hides both.
            ObjectCache.GetCachedObject("DungeonInfo.MapButton").SetActive(tutorialStage == TutorialStage.Finished || tutorialStage == TutorialStage.SecondDungeon);            
            ObjectCache.GetCachedObject("DungeonInfo.HomeButton").SetActive(tutorialStage == TutorialStage.Finished || tutorialStage == TutorialStage.SecondDungeon);

            bool showExitButton = true;
            // The exit panel is shown on every call, since showExitButton is fixed at true.
            ObjectCache.GetCachedObject("DungeonInfo.DungeonExitPanel").SetActive(showExitButton);
        }
        #endregion
    }
}
