/*
 * Sets Foreground sprites in this object's hierarchy to one sorting order taken from its row, with
 * particle renderers one below. Start walks the tree recursively; children that have children are
 * set twice, once inside the recursion and once after it.
 */
using UnityEngine;

namespace Keen.Utils {
    public class OrderLayerAbove : MonoBehaviour {
        private void Start() {
            GetElementSprites(transform);
        }

        public void GetElementSprites(Transform trans, int layerDifference = 0) {
            ChangeOrder(trans, layerDifference++);
            foreach(Transform tr in trans) {
                if(tr.childCount > 0) {
                    GetElementSprites(tr, layerDifference);
                    ChangeOrder(tr, layerDifference);
                    continue;
                }
                ChangeOrder(tr, layerDifference);
            }
        }

        void ChangeOrder(Transform tr, int layerDifference) {
            // The row uses this component's own local y for every renderer: y 2 with YMap 4 and
            // LayerRange -1000 gives -5650.
            int order = (Mathf.Abs(Mathf.RoundToInt(transform.localPosition.y) + GamePrefs.YMap) * GamePrefs.LayerRange) + 350;
            SpriteRenderer sr = tr.GetComponent<SpriteRenderer>();
            ParticleSystemRenderer pr = tr.GetComponent<ParticleSystemRenderer>();
            if(sr != null && sr.sortingLayerName == "Foreground") {
                sr.sortingOrder = order;
            }
            if(pr != null && pr.sortingLayerName == "Foreground") {
                pr.sortingOrder = order - 1;
            }
        }
    }
}
