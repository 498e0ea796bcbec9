using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Keen.HUD{

	/// <summary>
	/// The HUD's "secret found" tip: it shows, waits SecretTimeDelayFade, fades out over
	/// SecretTimeFade and hides again.
	/// </summary>
	public class TipsController : MonoBehaviour {

		public Image secretTip;

		public void ShowSecretTip(){
			GameManager GM = GameManager.instance;

			secretTip.DOKill ();
			secretTip.color = new Color (secretTip.color.r, secretTip.color.g, secretTip.color.b, 1f);
			secretTip.gameObject.SetActive (true);
			secretTip.DOFade (0f, GM.SecretTimeFade).SetDelay (GM.SecretTimeDelayFade).SetEase (GM.SecretEaseFade)
				.OnComplete (() => secretTip.gameObject.SetActive (false));
		}

		/// <summary>
		/// Called when the room is cleared.
		/// </summary>
		public void HideSecretTip(){
			secretTip.DOKill ();
			secretTip.gameObject.SetActive (false);
		}
	}
}
