using UnityEngine;

namespace DungeonMaster
{
    public class AnimatorNodeEvent : NodeEvent
    {
        public string triggerName = string.Empty;

        private Animator animator = null;

        private void Awake()
        {
            animator = gameObject.GetComponent<Animator>();
        }

        public override void Execute()
        {
            if(Application.isPlaying)
            {
                if (animator)
                {
                    animator.SetTrigger(triggerName);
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
