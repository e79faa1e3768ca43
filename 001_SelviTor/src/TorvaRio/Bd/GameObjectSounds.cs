/*
 * Plays a MasterAudio sound and fires a custom event when the object becomes enabled or disabled.
 * OnEnable only raises a flag, and the enable sound and event run in the next Update. The disable
 * sound and event run only if that Update already happened, so enabling and then disabling within
 * one frame plays neither.
 */
using UnityEngine;
using SelviTor.Client;
using DarkTonic.MasterAudio;

namespace TorvaRio.Bd
{
    public class GameObjectSounds : MonoBehaviour
    {
        private Transform cachedTransform;
        public string onEnableSound;
        public string onDisableSound;
        public string onEnableEvent;
        public string onDisableEvent;
        public float delay;

        /// <summary>
        /// True from OnEnable until the first following Update.
        /// </summary>
        private bool firstFrame;
        public bool playRandomVariation = true;
        public string variationName;

        void Start ()
        {
            cachedTransform = transform;
        }

        void OnEnable()
        {
            firstFrame = true;
        }
	
        void OnDisable()
        {
            // Disabled before any Update ran since enabling, so the enable cues never played and
            // the disable cues are skipped too.
            if (firstFrame)
                return;
            PlaySound(onDisableSound);
            TriggerEvent(onDisableEvent);
        }

        void Update()
        {
            if (firstFrame == false)
                return;
            firstFrame = false;
            PlaySound(onEnableSound);
            TriggerEvent(onEnableEvent);
        }

        private void PlaySound(string sound)
        {
            if ((sound == null) || (sound == string.Empty))
                return;

            // Null is passed as the variation only when random variation is off and no name is
            // set, and otherwise variationName is passed as it stands, even if empty.
            if (!playRandomVariation && string.IsNullOrEmpty(variationName))
            {
                MasterAudio.PlaySoundAndForget(sound, 1f, null, delay, null);
            }
            else
            {
                MasterAudio.PlaySoundAndForget(sound, 1f, null, delay, variationName);
            }
        }

        private void TriggerEvent(string customEvent)
        {
            if (string.IsNullOrEmpty(customEvent))
                return;

            // cachedTransform is set here because Start runs before the first Update, and both
            // callers run only after an Update.
            ClientHandler.Log("Trigger Custom Event {0}", customEvent);
            MasterAudio.FireCustomEvent(customEvent, cachedTransform.position, true);
        }
    }
}
