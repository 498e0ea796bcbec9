/*
 * Orders Foreground sprite and particle renderers in this object's hierarchy by its world row,
 * lowering each one by a depth counter. Start walks the tree with the counter at 0.
 */
using UnityEngine;

namespace Keen.Utils {
    public class OrderLayerChanger : MonoBehaviour {

        private void Start() {
            GetElementSprites(transform, 0);
        }

        public void GetElementSprites(Transform trans, int layerDifference = 0) {
            ChangeOrder(trans, layerDifference);
            foreach(Transform tr in trans) {
                if(tr.childCount > 0) {
                    // The += also changes this level's counter, so later siblings keep the raised
                    // value.
                    GetElementSprites(tr, layerDifference += 1);
                    ChangeOrder(tr, layerDifference);
                    continue;
                }
                ChangeOrder(tr, layerDifference);
            }
        }

        void ChangeOrder(Transform tr, int layerDifference) {
            SpriteRenderer sr = tr.GetComponent<SpriteRenderer>();
            ParticleSystemRenderer pr = tr.GetComponent<ParticleSystemRenderer>();
            if(sr != null && sr.sortingLayerName == "Foreground") {
                // At y 1 with YMap 4 and a counter of 0, the order is 5 * -40 = -200.
                sr.sortingOrder = (Mathf.Abs(Mathf.RoundToInt(transform.position.y) + GamePrefs.YMap) * -40) - layerDifference;
            }
            if(pr != null && pr.sortingLayerName == "Foreground") {
                pr.sortingOrder = (Mathf.Abs(Mathf.RoundToInt(transform.position.y) + GamePrefs.YMap) * -40) - layerDifference;
            }
        }
    }
}
