/*
 * Spawns a randomly picked character's prefab each time the left mouse button is released.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class AddressableTest : MonoBehaviour
{
	public List<BaseNonPlayableCharacter> BaseNonPlayableCharacters;

    // Update is called once per frame
	void Update()
	{
		if (Input.GetMouseButtonUp(0))
		{
			// The int overload of Random.Range excludes its upper bound, so with Count 3 the index
			// is 0, 1 or 2; the list must hold at least one entry.
			Instantiate(BaseNonPlayableCharacters[Random.Range(0, BaseNonPlayableCharacters.Count)].GetPrefab());
		}
	}
}
