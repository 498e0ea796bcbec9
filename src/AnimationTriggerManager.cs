/*
 * Runs delayed animation callbacks by name: StartTrigger receives names and delays from
 * AnimationEventManager and starts a coroutine for each. Each coroutine waits its delay, then
 * calls into the player or enemy script, or plays the menu theme. Start caches the player and, on
 * objects other than the player, the enemy script.
 */
using UnityEngine;
using System.Collections;
using Keen.Player;
using Keen.Enemy;


public class AnimationTriggerManager : MonoBehaviour {

	private GameObject _player;
	private PlayerController _playerScript;
	private EnemyBehaviour _enemyScript;

	// Use this for initialization
	void Start () {
		_player = GameObject.FindGameObjectWithTag ("Player");
		// The world map has no hero: there only the menu theme is triggered.
		if (_player == null)
			return;

		_playerScript = _player.GetComponent<PlayerController>();

		// Objects are compared by name, so a manager on the player object leaves _enemyScript null
		// and only enemy-side actions need it.
		if (transform.name != _player.transform.name) {
			_enemyScript = GetComponent<EnemyBehaviour>();
		}

	}

	public void StartTrigger (string [] methods, float[] times) {
		for (int i = 0; i < methods.Length; i++) {
			// The delay is passed as the coroutine's single argument; methods and times are read
			// at the same index, so times must be at least as long as methods.
			StartCoroutine (methods [i], times [i]);
		}
	}

	IEnumerator FinishEnemyHit (float waitTime) {
		yield return new WaitForSeconds (waitTime);
		_enemyScript.FinishEnemyHit ();
	}

	IEnumerator FinishEnemyAttack (float waitTime) {
		yield return new WaitForSeconds (waitTime);
		_enemyScript.FinishEnemyAttack ();
	}

	IEnumerator FinishPlayerHit (float waitTime) {
		yield return new WaitForSeconds (waitTime);
		_playerScript.FinishPlayerHit();
	}

	IEnumerator FinishPlayerOmni (float waitTime) {
		yield return new WaitForSeconds (waitTime);
		_playerScript.FinishPlayerOmni ();
	}

	IEnumerator PlayerTakeDamage (float waitTime) {
		yield return new WaitForSeconds (waitTime);
		// This goes through the enemy script, so this action belongs on an enemy's animation
		// rather than the player's.
		_enemyScript.VisualHitPlayer ();
	}

	IEnumerator PlayerStartOmni (float waitTime) {
		yield return new WaitForSeconds (waitTime);
		_playerScript.PlayerStartOmni ();
	}

	IEnumerator PlayMenuTheme (float waitTime) {
		yield return new WaitForSeconds (waitTime);
		Keen.Sound.SoundManager.instance.PlayTheme (GameManagerMain.instance.LoopSFX, true);
	}

}
