using UnityEngine;
using DG.Tweening;
using Keen.Sound;

namespace Keen.Utils {
    public static class UtilsFunctions {
        /// <summary>
        /// Pads value on the left with fill until it is length characters long, e.g. "3" gives "03".
        /// </summary>
        public static string FillString(this string value, string fill, int length) {
            while(value.Length < length) {
                value = fill + value;
            }
            return value;
        }

        /// <summary>
        /// Seconds as minutes and seconds, e.g. 90.4 gives "01:30".
        /// </summary>
        public static string FormatTime(this float time) {
            int seconds = Mathf.FloorToInt(time);
            return (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
        }

        /// <summary>
        /// True when the squared distance between a and b is below tolerance.
        /// </summary>
        public static bool V3Equal(this Vector3 a, Vector3 b, float tolerance = 0.0001f) {
            return (a - b).sqrMagnitude < tolerance;
        }

        /// <summary>
        /// Doors sit where the tile layer has a block, so the block under them is switched off and
        /// the door itself is the obstacle.
        /// </summary>
        public static bool replaceableElement(string gid) {
            return CheckType.isDoorType(gid);
        }

        public static bool PlayerLeft(Vector3 position) {
            return GameManager.instance.GetPlayerPosition().x < position.x;
        }

        public static bool PlayerRight(Vector3 position) {
            return GameManager.instance.GetPlayerPosition().x > position.x;
        }

        public static void FixedChangeOrder(float y, GameObject go) {
            FixedChangeOrder(y, go.transform);
        }

        /// <summary>
        /// Gives every sprite and particle renderer in the subtree the order of row y, as
        /// LayerOrganizer does, plus offset (250 lifts it to the "Top" layer).
        /// </summary>
        public static void FixedChangeOrder(float y, Transform tr, int offset = 0) {
            int order = (Mathf.Abs(Mathf.RoundToInt(y) + GamePrefs.YMap) * GamePrefs.LayerRange) + offset;
            SpriteRenderer sr = tr.GetComponent<SpriteRenderer>();
            ParticleSystemRenderer pr = tr.GetComponent<ParticleSystemRenderer>();
            if(sr != null) {
                sr.sortingOrder = order;
            }
            if(pr != null) {
                pr.sortingOrder = order;
            }
            foreach(Transform child in tr) {
                FixedChangeOrder(y, child, offset);
            }
        }

        /// <summary>
        /// Fades the source's volume to the music volume in duration seconds, after delay.
        /// </summary>
        public static void FadeIn(AudioSource source, float duration, float delay) {
            source.DOFade(SoundManager.instance.musicVolume, duration).SetDelay(delay);
        }

        /// <summary>
        /// Fades the source's volume to 0 in duration seconds, after delay.
        /// </summary>
        public static void FadeOut(AudioSource source, float duration, float delay) {
            source.DOFade(0f, duration).SetDelay(delay);
        }
    }
}
