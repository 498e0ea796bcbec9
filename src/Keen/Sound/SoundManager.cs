/*
 * Singleton that plays effects through a pool of child AudioSources, and music and ambience
 * through the first two AudioSources on its own object. Awake gathers the pool and the two music
 * sources, then applies both volumes, so the pool must exist before the volume setters run.
 * PlaySound reuses the first idle untagged source and PlaySpecificSound the first idle one tagged
 * "SpecificSound". Each adds a new child source when none is free, so the pool only grows. Played
 * volume is the matching global volume times the clip's own volume, and most changes are DOTween
 * fades.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Keen.Utils;
using Audio = Keen.Utils.Audio;

namespace Keen.Sound {
	public class SoundManager : Singleton<SoundManager> {
		[Serializable]
		public struct AudioNode {
			public string name;
			public AudioClip sound;
		}

		/// <summary>
		/// FillAudioDictionary copies these into audios, keyed by name; Hashtable.Add throws if two
		/// nodes share a name.
		/// </summary>
		public AudioNode[] audioNodes;
		public AudioSource themeSource;
		public AudioSource environmentalSource;

		/// <summary>
		/// Holds the children found at Awake plus the sources created later. Entries can be null (a
		/// child without an AudioSource, or one destroyed by ClearSounds), so every loop checks
		/// them.
		/// </summary>
		ArrayList soundSources;
		Hashtable audios;

		float m_sfxVolume = 1.0f;
		float m_musicVolume = 1.0f;

		public float sfxVolume {
			get { return m_sfxVolume; }
			set {
				m_sfxVolume = value;
				// Writes the raw value to each pooled source, so each clip's scaling is lost until
				// that source is played again.
				foreach (AudioSource source in soundSources)
					if (source != null) {
						source.volume = m_sfxVolume;
					}
			}
		}

		public float musicVolume {
			get { return m_musicVolume; }
			set {
				m_musicVolume = value;
				themeSource.volume = m_musicVolume;
				environmentalSource.volume = m_musicVolume;
			}
		}

		public void StopTheme () {
			themeSource.Stop();
			themeSource.clip = null;
		}

		public void StopEnvionmental () {
			if (environmentalSource) {
				environmentalSource.Stop();
				environmentalSource.clip = null;
			}
		}

		public void ClearSounds () {
			// Pooled references to destroyed children compare equal to null afterwards and are
			// skipped by the loops.
			foreach (Transform child in transform) {
				Destroy(child.gameObject);
			}
		}

		public void StopSounds () {
			foreach (AudioSource source in soundSources) {
				if (source != null) {
					source.clip = null;
					source.Stop();
				}
			}
		}

		public Audio.SoundClips PlayRandomSound (Audio.SoundClips[] clips) {
			// An empty array returns a default SoundClips without playing anything.
			if (clips.Length == 0) {
				return new Audio.SoundClips();
			}

			// The integer overload excludes the upper bound, so three clips give index 0, 1 or 2.
			int index = UnityEngine.Random.Range(0, clips.Length);

			PlaySound(clips[index]);
			return clips[index];
		}

		public void PauseAllSFX () {
			foreach (AudioSource source in soundSources) {
				if (source) {
					source.Pause();
				}
			}
		}

		public void ResumeAllSFX () {
			foreach (AudioSource source in soundSources) {
				if (source) {
					source.UnPause();
				}
			}
		}

		public void PauseSound (Audio.SoundClips clip) {
			foreach (AudioSource source in soundSources) {
				// Each fade callback gets its own source to stop.
				AudioSource src = source;
				if (src != null && src.isPlaying && src.clip == clip.sfx) {
					// Fades a matching source to silence over the game's door fade time.
					// FinishAudio then stops it and restores the effects volume, so the reused
					// source is not left silent.
					src.DOFade(0, GameManager.instance.TimeFadeOutDoor)
						.SetEase(Ease.Linear)
						.OnComplete(() => FinishAudio(src));
				}
			}
		}

		void FinishAudio (AudioSource src) {
			src.volume = m_sfxVolume;
			src.Stop();
		}

		public void PlaySound (Audio.SoundClips clip, bool loop = false) {
			foreach (AudioSource source in soundSources) {
				// Tagged sources are left to PlaySpecificSound. The volume fades over 0.5 s, for
				// example from its current level to 0.8 × 0.5 = 0.4.
				if (source != null && !source.isPlaying && source.transform.tag != "SpecificSound") {
					source.DOFade(m_sfxVolume * clip.volume, 0.5f);
					source.loop = loop;
					source.clip = clip.sfx;
					// A disabled source still takes the clip and ends the search without playing.
					if (source.enabled) source.Play();

					return;
				}
			}

			// A new source starts at full target volume with no fade.
			AudioSource newSource = CreateNewSource();
			newSource.loop = loop;
			newSource.clip = clip.sfx;
			newSource.volume = m_sfxVolume * clip.volume;
			newSource.Play();
		}

		public void PlaySpecificSound (Audio.SoundClips clip, Vector3 position, SoundOptions soundOptions, bool loop = true) {
			// Completing the tweens with the "SpecificSound" id runs their OnComplete (clearing
			// the clip) now. A pending clear-fade therefore cannot later null the clip or zero the
			// volume set below.
			DOTween.Kill("SpecificSound", true);

			foreach (AudioSource source in soundSources) {
				if (source != null && !source.isPlaying && source.transform.tag == "SpecificSound") {
					source.DOFade(m_sfxVolume * clip.volume, 0.5f);
					source.maxDistance = soundOptions.MaxDistance;
					source.minDistance = soundOptions.MinDistance;
					source.spatialBlend = soundOptions.SpatialBlend;
					source.pitch = soundOptions.Pitch;
					source.loop = loop;
					source.clip = clip.sfx;
					source.transform.position = position;
					source.Stop();
					source.Play();

					return;
				}
			}

			AudioSource newSource = CreateNewSpecificSource(position);
			newSource.maxDistance = soundOptions.MaxDistance;
			newSource.minDistance = soundOptions.MinDistance;
			newSource.spatialBlend = soundOptions.SpatialBlend;
			newSource.pitch = soundOptions.Pitch;
			newSource.loop = loop;
			newSource.volume = m_sfxVolume * clip.volume;
			newSource.clip = clip.sfx;
			newSource.Play();
		}

		public void ClearSpecificSound () {
			foreach (AudioSource source in soundSources) {
				AudioSource src = source;
				if (src != null && src.transform.tag == "SpecificSound") {
					// The id lets PlaySpecificSound finish these fades before it reuses a source.
					src.DOFade(0, 0.5f)
						.OnComplete(() => src.clip = null)
						.SetId("SpecificSound");
				}
			}
		}

		public void DestroySource () {
			if (instance.gameObject) {
				Destroy(instance.gameObject);
			}
		}

		public void ChangeThemeVolume (Audio.SoundClips clip) {
			themeSource.DOFade(musicVolume * clip.volume, 0.5f);
		}

		public void PlayTheme (Audio.SoundClips clip, bool loop = true) {
			ChangeThemeVolume(clip);
			// The same clip keeps playing without restarting, and a null clip only changes volume.
			if (clip.sfx != themeSource.clip && clip.sfx != null) {
				themeSource.Stop();
				themeSource.loop = loop;
				themeSource.clip = clip.sfx;
				themeSource.Play();
			}
		}

		public void ChangeEnvironmetalVolume (Audio.SoundClips clip) {
			environmentalSource.DOFade(m_musicVolume * clip.volume, 0.5f);
		}

		public void PlayEnvironmetal (Audio.SoundClips clip, bool withFade = false, float fadeTime = 1.0f, bool loop = true) {
			ChangeEnvironmetalVolume(clip);
			// Unlike PlayTheme, a null clip that differs from the current one stops the source and
			// plays nothing.
			if (clip.sfx != environmentalSource.clip) {
				environmentalSource.Stop();
				environmentalSource.loop = loop;
				environmentalSource.clip = clip.sfx;
				environmentalSource.Play();

				if (withFade) {
					// Starts silent and rises to musicVolume × clip.volume over fadeTime.
					environmentalSource.volume = 0f;
					environmentalSource.DOFade(m_musicVolume * clip.volume, fadeTime);
				}
			}
		}

		public AudioClip GetTheme () {
			return themeSource.clip;
		}

		public AudioClip GetEnvionmental () {
			return environmentalSource.clip;
		}

		AudioSource CreateNewSource () {
			GameObject source = new GameObject();
			source.transform.parent = instance.transform;
			source.transform.localPosition = Vector3.zero;
			AudioSource audioSource = source.AddComponent<AudioSource>();
			soundSources.Add(audioSource);

			return audioSource;
		}

		AudioSource CreateNewSpecificSource (Vector3 position) {
			GameObject source = new GameObject();
			source.transform.parent = instance.transform;
			source.transform.position = position;
			// The tag is what PlaySpecificSound and ClearSpecificSound use to pick these sources.
			source.transform.tag = "SpecificSound";

			AudioSource audioSource = source.AddComponent<AudioSource>();
			soundSources.Add(audioSource);

			return audioSource;
		}

		protected override void Awake () {
			base.Awake();
			GetAudioSources();
			FillAudioDictionary();

			musicVolume = 1.0f;
			sfxVolume = 1.0f;
		}

		void GetAudioSources () {
			soundSources = new ArrayList();
			foreach (Transform child in transform) {
				AudioSource source = child.GetComponent<AudioSource>();
				soundSources.Add(source);
			}

			// Needs at least two AudioSource components on this object, and their component order
			// decides which is theme and which is environmental.
			themeSource = instance.GetComponents<AudioSource>()[0];
			environmentalSource = instance.GetComponents<AudioSource>()[1];
		}

		void FillAudioDictionary () {
			audios = new Hashtable();
			if (audioNodes != null) {
				foreach (AudioNode node in audioNodes) {
					audios.Add(node.name, node.sound);
				}
			}
		}
	}
}
