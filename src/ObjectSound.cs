/*
 * On Start, asks SoundManager.PlaySpecificSound to play the chosen clip at this object's position.
 * The inspector's pitch, spatial blend and minimum and maximum distance are passed through
 * SoundOptions.
 */
using UnityEngine;
using Keen;
using Keen.Sound;
using Keen.Utils.Audio;

public class ObjectSound : MonoBehaviour {

    public SoundClips Sound;
    public float Pitch;
    public float MinDistance;
    public float MaxDistance;
    public float SpatialBlend;

    void Start()
    {
        SoundOptions options = new SoundOptions()
        {
            Pitch = this.Pitch,
            SpatialBlend = this.SpatialBlend
        };

        options.MinDistance = this.MinDistance;
        options.MaxDistance = this.MaxDistance;

        SoundManager.instance.PlaySpecificSound(Sound, this.transform.position, options, true);
    }

	// Update is called once per frame
	void Update () {
		
	}
}
