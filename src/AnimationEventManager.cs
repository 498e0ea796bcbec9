/*
 * Drives an animator's timed actions: on entering a state it turns its configured action/time
 * pairs into two parallel arrays of names and delays. It hands them to the AnimationTriggerManager
 * on the animator's object or a parent, which runs each name as a delayed coroutine.
 */
using UnityEngine;
using Keen.Sound;
using Keen.Utils.Audio;

public class AnimationEventManager : StateMachineBehaviour {

	public enum Acions {FinishEnemyHit, FinishEnemyAttack, FinishPlayerHit, FinishPlayerOmni, PlayerTakeDamage, PlayerStartOmni, PlayMenuTheme, PlayTheme, PlaySound };

	[System.Serializable]
	public struct ActionFrames {
		public float time;
		public Acions action;
	}
	public ActionFrames[] animationCalls;

	private AnimationTriggerManager _animationTrigger;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

		string [] tmpCalls = new string[animationCalls.Length];
		float [] tmpTimes = new float[animationCalls.Length];

		int currentStack = 0;

		foreach (ActionFrames curFrame in animationCalls) {
			tmpCalls[currentStack] = curFrame.action.ToString();

			// A time of -1 means the state's reported length; any other time is divided by the
			// state speed, so 0.5 at speed 2 becomes a 0.25 second delay.
			tmpTimes[currentStack] = curFrame.time == -1 ? stateInfo.length : curFrame.time / stateInfo.speed;

			currentStack++;
		}

		_animationTrigger = animator.transform.GetComponentInParent<AnimationTriggerManager> ();

		// Each enum name is started by name as a coroutine on the trigger manager, so a name needs
		// a coroutine there with the same spelling.
		_animationTrigger.StartTrigger (tmpCalls, tmpTimes);
	}

	public void PlayMenuTheme () {
		SoundManager.instance.PlayTheme (GameManagerMain.instance.LoopSFX, true);
	}

	public void PlayTheme (SoundClips sound) {
		SoundManager.instance.PlayTheme (sound, true);
	}

	public void PlaySound (SoundClips sound) {
		SoundManager.instance.PlaySound (sound, false);
	}
}
