/*
 * Base animator state behaviour that calls Trigger once, at state entry, at state exit, or once
 * playback reaches a time threshold.
 */
using UnityEngine;

namespace SelviTor.Client 
{
	public class TimedBehaviour : StateMachineBehaviour
	{
		/// <summary>
		/// Decides when Trigger runs: on entry, on exit, at a fraction of one loop, or at a number
		/// of seconds into the loop.
		/// </summary>
		public enum ActivationPoint
		{
			Enter,
			Exit,
			NormalizedTime,
			RealTime
		}
		
		public ActivationPoint TriggerPoint;
		public float Time;

		private bool triggered = false;
		private float prevTime;

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			triggered = false; 
			prevTime = 0;
			if (TriggerPoint == ActivationPoint.Enter) {
				Trigger(animator);
			}
		}

		/// <summary>
		/// For looping states, the wrap of the fractional time clears the triggered flag, so the
		/// trigger fires again on each loop.
		/// </summary>
		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {		
			if (stateInfo.loop) {
				// detect state loops and reset trigger
				float time = stateInfo.normalizedTime % 1;
				// loop detection
				if (triggered && time < prevTime) {
					triggered = false;
				}
				prevTime = time;
			}

			if (TriggerPoint == ActivationPoint.Enter || TriggerPoint == ActivationPoint.Exit || triggered) {
				return;
			}
			
			float currTime;
			switch (TriggerPoint) {
				default:
				case ActivationPoint.NormalizedTime:
					currTime = stateInfo.normalizedTime % 1;
					break;
				case ActivationPoint.RealTime:
					// Converts the loop fraction to seconds: at a 2 second clip and normalizedTime
					// 1.25, currTime is 0.5.
					currTime = (stateInfo.normalizedTime % 1) * stateInfo.length;
					break;
			}

			// A non-looping state that has finished fires anyway, so a Time beyond the clip still
			// triggers once.
			if (currTime >= Time || (stateInfo.normalizedTime >= 1 && !stateInfo.loop)) {
				Trigger(animator);
			}
		}

		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			if (TriggerPoint == ActivationPoint.Exit) {
				Trigger(animator);
			}
		}

		virtual protected void Trigger(Animator animator) {
			// Overrides must call this base method so the behaviour records that it fired and does
			// not fire again in the same pass.
			triggered = true;
		}
	}
}
