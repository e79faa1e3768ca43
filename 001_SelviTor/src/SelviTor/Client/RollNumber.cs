/*
 * Drives a RollingNumber component from an animator state: it resets the number on enter,
 * refreshes it during playback and finishes the roll on exit.
 */
using UnityEngine;
using SelviTor.UI;

namespace SelviTor.Client 
{
	public class RollNumber : StateMachineBehaviour 
	{
		private RollingNumber rollingNumber;
		private float prevTime;
		
		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			if (rollingNumber == null) {
				// The component is cached after the first lookup and reused on later entries.
				rollingNumber = animator.GetComponent<RollingNumber>();
			}
			
			rollingNumber.RefreshNumber(0.0f);
		}
		
		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			// Only the fractional part of normalizedTime matters; a value smaller than prevTime
			// means the state looped, so the baseline restarts.
			float time = stateInfo.normalizedTime % 1;
			if (time < prevTime) {
				prevTime = time;
			}
			// Refreshes at most once per RefreshTime: with RefreshTime 0.1 and prevTime 0.35, time
			// 0.47 refreshes, while 0.40 waits.
			if (time >= prevTime + rollingNumber.RefreshTime) {
				rollingNumber.RefreshNumber(time);
				prevTime = time;
			}
		}
		
		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			rollingNumber.FinishRoll();
		}
	}
}
