/*
 * Plays optional MasterAudio sounds and fires optional MasterAudio custom events when the pointer
 * goes down or up on this object; any of the four names that is null or empty is skipped.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TorvaRio.Bd
{
    public class ButtonSounds : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
    {
        private Transform cachedTransform;

        public string pointerDownSound;
        public string pointerUpSound;

        public string pointerDownEvent;
        public string pointerUpEvent;

        /// <summary>
        /// Caches the transform that sounds follow and that events are positioned at.
        /// </summary>
        private void Start () 
        {
            this.cachedTransform = transform;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            PlaySound(this.pointerDownSound);
            TriggerEvent(pointerDownEvent);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            PlaySound(this.pointerUpSound);
            TriggerEvent(pointerUpEvent);
        }

        private void PlaySound(string sound)
        {
            if (sound != null && sound != string.Empty)
            {
                // The sound follows this object's transform while it plays.
                MasterAudio.PlaySound3DFollowTransformAndForget(sound, this.cachedTransform);
            }
        }

        private void TriggerEvent(string customEvent) {
            if (!string.IsNullOrEmpty(customEvent)) {
                MasterAudio.FireCustomEvent(customEvent, this.cachedTransform.position);
            }
        }
    }
}
