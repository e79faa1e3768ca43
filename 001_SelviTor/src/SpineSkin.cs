/*
 * Unity PropertyAttribute with the same prefix and data field strings as SpineAnimation, both
 * empty by default.
 */
using UnityEngine;

public class SpineSkin : PropertyAttribute
{
	public string startsWith = string.Empty;
	public string dataField = string.Empty;

	public SpineSkin(string startsWith = "", string dataField = "")
	{
		this.startsWith = startsWith;
		this.dataField = dataField;
	}
}
