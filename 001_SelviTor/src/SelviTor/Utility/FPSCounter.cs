/*
 * Shows the frame rate on up to three optional labels each frame: the current frame's rate, an
 * average posted once per AverageRefreshTime seconds, and a windowed minimum. Each label is
 * skipped while unassigned. All three are coloured green, yellow or red against the same two
 * thresholds.
 */
using UnityEngine;
using System;

namespace SelviTor.Utility {
	public class FPSCounter : MonoBehaviour {
		public UnityEngine.UI.Text fpsText;
		public UnityEngine.UI.Text averageText;
		public UnityEngine.UI.Text minText;
		
	    public int yellowThreshold = 60;
	    public int redThreshold = 20;

	    public float AverageRefreshTime = 1.0f;
	    public float MinRefreshTime = 4.0f;

	    private int averageFrames = 0;
	    /// <summary>
	    /// Starts at zero so the first frame posts a value at once instead of waiting a whole
	    /// window.
	    /// </summary>
	    private float averageTimeLeft = 0;
	    private float averageAccum = 0;

	    private int minFrames = 0;
	    private float minTimeLeft = 0;
	    private float minAccum = 0;
        private float min = 0;

	    void Awake() {
	    }
	    
	    void Update() {
	        if (fpsText != null) {
	            RefreshFPS();
	        }

	        if (averageText != null) {
	            RefreshAverage();
	        }

	        if (minText != null) {
	            RefreshMin();
	        }
	    }

	    void RefreshFPS() {
	        // For example, a 0.02 s frame gives 50 FPS and 20 ms. With the default thresholds it
	        // shows yellow, since 50 is below 60 but not below 20.
	        float fps = 1.0f / Time.deltaTime;
	        fpsText.text = Str.Format("FPS: {0}, ms: {1}", Math.Round(fps, 1), Time.deltaTime * 1000.0f);

	        if (fps < yellowThreshold) {
	            if (fps < redThreshold) {
	                fpsText.color = Color.red;
	            } else {
	                fpsText.color = Color.yellow;
	            }
	        } else {
	            fpsText.color = Color.green;
	        }
	    }

	    void RefreshAverage() {
	        averageTimeLeft -= Time.deltaTime;
	        // Time.deltaTime is scaled by Time.timeScale, so timeScale / deltaTime gives the frame
	        // rate regardless of time scaling. With timeScale 1 it equals 1 / deltaTime.
	        averageAccum += Time.timeScale / Time.deltaTime;
	        ++averageFrames;

	        if (averageTimeLeft <= 0.0f) {
	            float avg = averageAccum / averageFrames;

	            averageText.text = Str.Format("Average: {0}", Math.Round(avg, 1));

	            if (avg < yellowThreshold) {
	                if (avg < redThreshold) {
	                    averageText.color = Color.red;
	                } else {
	                    averageText.color = Color.yellow;
	                }
	            } else {
	                averageText.color = Color.green;
	            }

	            averageTimeLeft = AverageRefreshTime;
	            averageAccum = 0.0f;
	            averageFrames = 0;
	        }

	    }

	    /// <summary>
	    /// The candidate is the window's running average, lowered to the current frame's rate if
	    /// that is smaller. It is posted when the window expires or as soon as it drops below the
	    /// shown minimum, and each post restarts the window. For example, with 45 shown, a 30 FPS
	    /// frame posts 30 at once.
	    /// </summary>
	    void RefreshMin() {
	        minTimeLeft -= Time.deltaTime;
	        minAccum += Time.timeScale / Time.deltaTime;
	        ++minFrames;

            float fps = 1.0f / Time.deltaTime;
	        float avg = minAccum / minFrames;

            if (fps < avg) {
                avg = fps;
            }

	        if (minTimeLeft <= 0.0f || avg < min) {
	            min = avg;

	            minText.text = Str.Format("Min: {0}", Math.Round(min, 1));

	            if (min < yellowThreshold) {
	                if (min < redThreshold) {
	                    minText.color = Color.red;
	                } else {
	                    minText.color = Color.yellow;
	                }
	            } else {
	                minText.color = Color.green;
	            }

	            minTimeLeft = MinRefreshTime;
	            minAccum = 0.0f;
	            minFrames = 0;
	        }
	    }
	}
}
