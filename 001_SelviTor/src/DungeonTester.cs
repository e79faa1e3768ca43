/*
 * Runs a scripted pass through the current dungeon: Start requests the first room move with a
 * callback, each entered room waits a random three to six seconds plus one more, then moves on,
 * and a missing room transform ends the run by destroying the dungeon.
 */
using UnityEngine;
using System.Collections;
using DungeonMaster;

public class DungeonTester : MonoBehaviour
{
    const string PREFIX = "[" + "DungeonTester" + "]" + " ";

	void Start()
	{
		Debug.Log(PREFIX + "Start dungeon transition");
		Dungeon.Current.MoveToNextRoom(OnEnteredRoom);
	}

	private void OnEnteredRoom(Transform roomTf)
	{
		if (roomTf)
		{
			Debug.Log(PREFIX + "OnEnteredRoom");

            StartCoroutine(SimulateBattle());
		}
		else
		{
			Debug.Log(PREFIX + "End of dungeon!");

            // Destroy dungeon at end.
			Dungeon.Current.DestroyDungeon();
		}
	}

	IEnumerator SimulateBattle()
	{
		Debug.Log(PREFIX + "Spawning Monsters!");

		yield return new WaitForSeconds(Random.Range(3f, 6f));

		Debug.Log(PREFIX + "Monsters Killed!");

		yield return new WaitForSeconds(1.0f);

		Debug.Log(PREFIX + "Moving to next room!");

		// Dungeon clears its stored callback once it has been invoked, so every move request must
		// hand the callback over again.
		Dungeon.Current.MoveToNextRoom(OnEnteredRoom);
	}
}
