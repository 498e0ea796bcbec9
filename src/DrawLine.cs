/*
 * Animates a line between two map points and then unlocks the target blip. DrawLineOverTime
 * creates a LineRenderer with both ends at the origin and caches the blip, its particle system and
 * its rest position. Update then extends the far end each frame and shakes the blip harder as the
 * line nears it. On arrival it shakes the camera, plays a sound, swaps the blip sprite, plays the
 * particle and schedules SelectBlip, which restores the blip and hands control back to the map
 * manager.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Keen.Sound;

public class DrawLine : MonoBehaviour {
    Vector3 originPosition;
    Vector3 finalPosition;
    LineRenderer lineComponent;

    WorldMapManager MapManager;
    GameObject lastBlipObject;
    ParticleSystem lastBlipParticle;

    float counter;
    float dist;
    float shakeStrength;
    bool isConnected;

    public float shakeAmount;

    Vector3 blipPosition;

    public void DrawLineOverTime(Vector3 originPosition, Vector3 finalPosition, Transform parent, Material lineMaterial, Transform lastBlip, WorldMapManager MapManager = null) {

        // The manager from the first call that sets it is kept; later arguments are ignored.
        if(this.MapManager == null) {
            this.MapManager = MapManager;
        }
        lastBlipObject = lastBlip.gameObject;
        // Each line grows from the start again.
        counter = 0;
        isConnected = false;
        this.originPosition = originPosition;
        this.finalPosition = finalPosition;
        dist = Vector3.Distance(originPosition, finalPosition);

        GameObject myLine = new GameObject("Line");
        myLine.transform.SetParent(parent);
        myLine.transform.position = new Vector3(0, 0, 2);

        lineComponent = myLine.AddComponent<LineRenderer>();
        lineComponent.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lineComponent.receiveShadows = false;
        lineComponent.material = lineMaterial;
        // Both points start at the origin, so the line has zero length until Update moves point 1.
        lineComponent.SetPosition(0, originPosition);
        lineComponent.SetPosition(1, originPosition);

        lineComponent.SetColors(GameManagerMain.instance.ColorLine, GameManagerMain.instance.ColorLine);
        lineComponent.SetWidth(this.MapManager.lineWidth, this.MapManager.lineWidth);

        // In local space the points are read relative to the new object, which was placed at world
        // z 2.
        lineComponent.useWorldSpace = false;

        SoundManager.instance.PlaySound(GameManagerMain.instance.StartLineSFX, false);

        lastBlipParticle = lastBlip.GetChild(1).GetComponent<ParticleSystem>();
        blipPosition = lastBlip.position;
    }

    private void Update() {

        if(lastBlipObject && !isConnected) {
            Vector2 shakeMe = Random.insideUnitCircle;
            lastBlipObject.transform.position = new Vector3((shakeMe.x * shakeStrength) + blipPosition.x, (shakeMe.y * shakeStrength) + blipPosition.y);
        }

        if(lineComponent != null && !isConnected) {
            // Mathf.Lerp clamps its factor to 0..1, so counter past 1 leaves the end at dist; with
            // TimeLine 0.5 the line takes 2 seconds.
            counter += (GameManagerMain.instance.TimeLine * Time.deltaTime);

            float lerpSegment = Mathf.Lerp(0, dist, counter);

            Vector3 resultPosition = (lerpSegment * Vector3.Normalize(finalPosition - originPosition)) + originPosition;

            lineComponent.SetPosition(1, resultPosition);

            // Joined once counter reaches 1, when the end sits on finalPosition.
            isConnected = counter >= 1;

            if(isConnected) {
                Camera.main.DOShakePosition(GameManagerMain.instance.ShakeBlipTime,
                                            GameManagerMain.instance.ShakeBlipStrength,
                                            GameManagerMain.instance.ShakeBlipVibration);

                SoundManager.instance.PlaySound(GameManagerMain.instance.FinishLineSFX, false);
                lastBlipObject.GetComponent<Image>().sprite = MapManager.buttonUnlockedPF.GetComponent<Image>().sprite;
                if(lastBlipParticle) {
                    lastBlipParticle.Play();
                }
                // SelectBlip runs by name after the delay, and the blip stays at finalPosition
                // until then because the shake only runs while unconnected.
                Invoke("SelectBlip", GameManagerMain.instance.TimeToSelectBlip);

                lastBlipObject.transform.position = finalPosition;
            } else {
                var distanceInvert = Vector3.Distance(resultPosition, finalPosition);
                // The shake grows as the gap shrinks, with the divisor held at 0.2: shakeAmount
                // 0.1 gives 0.1 at a 1 unit gap and 0.5 at any gap under 0.2.
                shakeStrength = shakeAmount / ((distanceInvert < .2f) ? .2f : distanceInvert);
            }

        } else {
            // Dropping the reference after connecting stops further growth; the line object itself
            // remains in the scene.
            lineComponent = null;
        }
    }

    /// <summary>
    /// Clearing lastBlipObject after restoring its position also keeps Update from shaking it
    /// again.
    /// </summary>
    public void SelectBlip() {
        MapManager.canInteract = true;
        MapManager.OnClick_Select(lastBlipObject);
        lastBlipObject.transform.position = blipPosition;
        lastBlipObject = null;
        MapManager.buttonsInterface.SetActive(true);
        MapManager.canScrollMap = true;
        MapManager.SetFocus(Keen.Utils.GamePrefs.lastMap);
    }
}
