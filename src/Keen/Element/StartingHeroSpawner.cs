/*
 * On Start, spawns the hero prefab at the spawner's position and parents it under the object named
 * LevelObjects.
 */
using UnityEngine;

namespace Keen.Element
{
	public class StartingHeroSpawner : MonoBehaviour
	{
		public GameObject hero;

		// Use this for initialization
		void Start ()
		{
			GameObject spawnedHero = Instantiate (hero, transform.position, Quaternion.identity);
			spawnedHero.transform.SetParent (GameObject.Find ("LevelObjects").transform);
		}

	}
}
