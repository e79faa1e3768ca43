/*
 * Scrolls the main texture of this object's material by speed times elapsed game time on both
 * axes, so the offset keeps growing without any wrap.
 */
using UnityEngine;
using SelviTor.Client;

public class TextureScroll : MonoBehaviour {

	public float scrollSpeedU = 0.5f;
	public float scrollSpeedV = 0.5f;
	
	Renderer rend;
	
	void Start ()
	{
		rend = GetComponent<Renderer>();
	}	
	
	void Update () 
	{
		float offsetU = Time.time * scrollSpeedU;
		float offsetV = Time.time * scrollSpeedV;
		
		rend.material.SetTextureOffset ("_MainTex", new Vector2 (offsetU, offsetV));
	}
}
