/*
 * Unity PropertyAttribute with no settings; its constructor does nothing.
 */
using UnityEngine;

public class SpineAtlasRegion : PropertyAttribute
{
	public SpineAtlasRegion()
	{
	}
}
