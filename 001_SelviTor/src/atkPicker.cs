/*
 * On each enable, fires the "sword" or "axe" trigger at even odds. The integer Random.Range
 * excludes its upper bound, so it returns only 1 or 2.
 */
using UnityEngine;

public class atkPicker : MonoBehaviour {
	void OnEnable() {
		int r = UnityEngine.Random.Range(1, 3);
		if (r == 1) {
			transform.GetComponent<Animator>().SetTrigger("sword");
		} else {
			transform.GetComponent<Animator>().SetTrigger("axe");
		}
	}
}
