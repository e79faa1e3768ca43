/*
 * Pulls each live particle of this object's ParticleSystem from the position where it was first
 * seen toward target, reaching target at the end of its start lifetime, with an optional easing
 * curve. Start positions and elapsed times are kept in lists indexed like the particle buffer. fin
 * becomes true once particles have appeared and then all died.
 */
using UnityEngine;
using System.Collections.Generic;

public class coinAttract : MonoBehaviour {

	ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1000];
	ParticleSystem p;
	public bool easeIn = false;
	public bool easeOut = false;
	public bool easeInHard = false;
	public bool easeInOut = false;
	
	public Vector3 target;
	float t;
	int previousParticleCount;
	List<Vector3> startPos;
	List<float> currentTime;
	bool started = false;
	public bool fin = false;

	void OnEnable () {
		p = GetComponent<ParticleSystem> ();
		previousParticleCount = 0;
		startPos = new List<Vector3>();
		currentTime = new List<float>();
	}

	void Update () {
		int numParticlesAlive = GetComponent<ParticleSystem>().GetParticles(particles);

		// Dead particles are matched to the front of the lists; for example, 10 alive dropping to
		// 7 removes the first three entries.
		if(numParticlesAlive < previousParticleCount){
			int diff = previousParticleCount - numParticlesAlive;
			for (int i = 0; i < diff; i++) {
				startPos.RemoveAt(0);
				currentTime.RemoveAt(0);
			}
			previousParticleCount = numParticlesAlive;
		}
		
		// Change only the particles that are alive
		for (int i = 0; i < numParticlesAlive; i++)
		{	
			if(numParticlesAlive > previousParticleCount){
				// Particles at indices past last frame's count are new, and their current position
				// becomes their start position.
				if(i+1 > previousParticleCount){
					startPos.Add(particles[i].position);
					currentTime.Add (0.0f);
				}
			}
			
			float max_time = particles[i].startLifetime;
			float t = currentTime[i];
			t += Time.deltaTime;
			currentTime[i] = t;
			// Clamping keeps v at most 1; for example, lifetime 2 and t 2.5 give v 1, so the
			// particle rests on target.
			if(t > max_time)
				t = max_time;
			
			float v = t/max_time;
			
			// Only the first easing flag that is set applies, checked in the order easeOut,
			// easeIn, easeInHard, easeInOut; with none set, motion is linear.
			if(easeOut)
			{
				v = Mathf.Sin(v * Mathf.PI * 0.5f);
			}else if(easeIn)
			{
				v = 1.0f - Mathf.Cos(v * Mathf.PI * 0.5f);
			}else if(easeInHard)
			{
				v = v*v*v;
			}else if(easeInOut)
			{
				// Smootherstep curve 6v^5 - 15v^4 + 10v^3; for example, v 0.5 gives 0.5, with zero
				// slope at both ends.
				v = v * v * v * (v * (6f*v - 15f) + 10f);
			}
			
			particles[i].position = Vector3.Lerp(startPos[i], target, v);
		}
		
		p.SetParticles(particles, numParticlesAlive);	
		previousParticleCount = numParticlesAlive;
		if(started){
			if(numParticlesAlive == 0){
				fin = true;
			}
		}else if(numParticlesAlive > 0){
			started = true;
		}
	}
}
