/*
 * Gives a level pickup its look and its pickup feedback. An optional element type is chosen by
 * index into elementInfo; it adds that element's prefab as a child and switches the sound and
 * particles to the element's own. Assemble places the object and hides it when it was already
 * picked. Picked then plays audio and spawns a particle effect, which a coroutine destroys after
 * the particle system's duration.
 */
using UnityEngine;
using System.Collections;

namespace Keen.Element
{

    public class CollectibleBehaviour : MonoBehaviour
    {
        [Header("Element Collectible")]
        public ELEMENT_INFO[] elementInfo;
        private bool isElement = false;
        [Header("SoundFX")]
        public Keen.Utils.Audio.SoundClips[] _collected;
        private string idCollectible;
        [Header("GFX")]
        public GameObject particleGFX;
        [Header("Elements")]
        [HideInInspector]
        public int idType;
        [HideInInspector]
        public bool picked;

        /// <summary>
        /// idType must be a valid index into elementInfo. The prefab is parented with
        /// worldPositionStays false, so Vector3.zero becomes the local origin of this collectible.
        /// </summary>
        public void SetElementType(int idType)
        {
            this.idType = idType;
            GameObject objInstantiated = Instantiate(elementInfo[idType].elementPrefab, Vector3.zero, Quaternion.identity);
            objInstantiated.transform.SetParent(transform, false);
            isElement = true;
        }

        // Use this for initialization
        void Start()
        {
        }

        public void Assemble(Vector2 pos, bool picked)
        {
            transform.position = pos;
            this.picked = picked;
            // A collectible restored as picked is deactivated so it no longer shows in the level.
            if (picked)
            {
                gameObject.SetActive(false);
            }
        }

        public void setCollectibleType(string id)
        {
            idCollectible = id;
        }

        public string getCollectibleType()
        {
            return idCollectible;
        }

        public void Picked()
        {
            // Picked only reads this flag and never sets it; Assemble or the public field set it.
            if (!picked)
            {
                if (!isElement)
                {
                    Sound.SoundManager.instance.PlayRandomSound(_collected);
                    if (particleGFX)
                    {
                        GameObject particleInstance = Instantiate(particleGFX, transform.position, Quaternion.identity);
                        // The particle object lives for one duration of its ParticleSystem. The
                        // prefab must carry that component, or GetComponent returns null and this
                        // line throws.
                        StartCoroutine(DestroyParticle(particleInstance, particleInstance.GetComponent<ParticleSystem>().duration));
                    }
                }
                else
                {
                    Utils.Audio.SoundClips clip = elementInfo[idType].elementAudio;
                    GameObject gfx = elementInfo[idType].elementGFX;
                    if (clip.sfx)
                    {
                        Sound.SoundManager.instance.PlaySound(clip);
                    }
                    if (gfx)
                    {
                        GameObject particleInstance = Instantiate(gfx, transform.position, Quaternion.identity);
                        StartCoroutine(DestroyParticle(particleInstance, particleInstance.GetComponent<ParticleSystem>().duration));
                    }
                }
            }
        }

        IEnumerator DestroyParticle(GameObject particleInstance, float duration)
        {
            yield return new WaitForSeconds(duration);
            Destroy(particleInstance);
        }
    }

}
