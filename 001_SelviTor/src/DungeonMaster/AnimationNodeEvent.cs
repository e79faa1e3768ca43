using UnityEngine;

namespace DungeonMaster
{
    public class AnimationNodeEvent : NodeEvent
    {
        private Animation cachedAnimation = null;

        private void Awake()
        {
            cachedAnimation = gameObject.GetComponent<Animation>();
        }

        public override void Execute()
        {
            if (Application.isPlaying)
            {
                if (cachedAnimation != null)
                {
                    cachedAnimation.Play();
                }
            }
            else
            {
#if UNITY_EDITOR
                string logStr = string.Format("{0} : AnimatorNodeEvent Trigger called in editor ", gameObject.name);

                Debug.Log(logStr);
#endif
            }
        }
    }
}
