/*
 * Keeps a character's sprites and particles sorted by its row while preserving their order
 * relative to each other. OnEnable gathers the renderers under the first child and the object's
 * own sprite, records their sorting orders and turns them into offsets below the highest one.
 * RearrangeOrder sets each renderer to a base computed from the rounded y plus 100, minus its
 * offset. BringToFront does the same with plus 500 and sets canChangeLayer to false, which makes
 * RearrangeOrder do nothing until the flag is set back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Keen.Utils;
using Keen.Enemy;

public class LayerOrganizer : MonoBehaviour {

    public bool isPlayer;
    [System.NonSerialized]
    public List<SpriteRenderer> _listSprites = new List<SpriteRenderer>();
    private List<int> _originalOrder = new List<int>();
    private int maxOriginalOrder;

    private List<int> _originalParticleOrder = new List<int>();
    private int maxOriginalParticleOrder;

    private List<ParticleSystemRenderer> _listParticleSprites = new List<ParticleSystemRenderer>();

    public bool canChangeLayer = true;

    private void Awake() { }

    private void OnEnable() {
        // Each enable scans the renderers again; their current orders give the same offsets.
        _listSprites.Clear();
        _originalOrder.Clear();
        _listParticleSprites.Clear();
        _originalParticleOrder.Clear();

        if(transform.childCount > 0) {
            // Only the first child's subtree is scanned; other children are not.
            GetPlayerSprites(transform.GetChild(0));
        }

        if(GetComponent<SpriteRenderer>()) {
            _listSprites.Add(GetComponent<SpriteRenderer>());
            _originalOrder.Add(GetComponent<SpriteRenderer>().sortingOrder);
        }

        //DEFINE YOUR PLAYER'S BIGGEST POSITION
        maxOriginalParticleOrder = int.MinValue;
        // Starting at int.MinValue lets any recorded order become the maximum.
        maxOriginalOrder = int.MinValue;

        //Invert each sprite original order
        for(int i = 0; i < _originalOrder.Count; i++) {
            if(_originalOrder[i] > maxOriginalOrder)
                maxOriginalOrder = _originalOrder[i];
        }
        for(int i = 0; i < _originalParticleOrder.Count; i++) {
            if(_originalParticleOrder[i] > maxOriginalParticleOrder)
                maxOriginalParticleOrder = _originalParticleOrder[i];
        }

        for(int i = 0; i < _originalOrder.Count; i++) {
            // Orders 5, 3 and 0 give offsets 0, 2 and 5, so the highest renderer stays on top
            // after subtraction.
            _originalOrder[i] = maxOriginalOrder - _originalOrder[i];
        }
        for(int i = 0; i < _originalParticleOrder.Count; i++) {
            _originalParticleOrder[i] = maxOriginalParticleOrder - _originalParticleOrder[i];
        }


        RearrangeOrder();
    }

    public void BringToFront() {
        canChangeLayer = false;
        float yPos = transform.position.y;

        if(GetComponent<EnemyBehaviour>()) {
            // For an enemy, the player is unlocked and reordered first, and the enemy's row comes
            // from its next position.
            GameManager.instance.GetPlayerScript().layerOrganizer.canChangeLayer = true;
            GameManager.instance.GetPlayerScript().layerOrganizer.RearrangeOrder();
            yPos = GetComponent<EnemyBehaviour>().nextPos.y;
        }
        // With y 2, YMap 4 and LayerRange -1000 the base is 6 * -1000 + 500 = -5500, above the
        // -5900 that RearrangeOrder gives the same row.
        int bringToFront = (Mathf.Abs(Mathf.RoundToInt(yPos) + GamePrefs.YMap) * GamePrefs.LayerRange) + 500;
        for(int i = 0; i < _listSprites.Count; i++) {
            _listSprites[i].sortingOrder = bringToFront - _originalOrder[i];
        }
        for(int i = 0; i < _listParticleSprites.Count; i++) {
            _listParticleSprites[i].sortingOrder = bringToFront - _originalParticleOrder[i];
        }
    }


    public void RearrangeOrder(bool localPosition = false) {
        if(!canChangeLayer)
            return;

        // An enemy about to hit the player keeps its current order.
        if(GetComponent<EnemyBehaviour>() && GetComponent<EnemyBehaviour>().willHitPlayer) {
            return;
        }
        int orderPriority = (Mathf.Abs(Mathf.RoundToInt(transform.position.y) + GamePrefs.YMap) * GamePrefs.LayerRange) + 100;
        if(localPosition) {
            // The local option measures the row from the parent-relative y instead.
            orderPriority = (Mathf.Abs(Mathf.RoundToInt(transform.localPosition.y) + GamePrefs.YMap) * GamePrefs.LayerRange) + 100;
        }
        for(int i = 0; i < _listSprites.Count; i++) {
            _listSprites[i].sortingOrder = orderPriority - _originalOrder[i];
        }
        for(int i = 0; i < _listParticleSprites.Count; i++) {
            _listParticleSprites[i].sortingOrder = orderPriority - _originalParticleOrder[i];
        }
    }

    /// <summary>
    /// Depth-first; each sprite and particle is added with its order at the same index, keeping the
    /// order and renderer lists parallel.
    /// </summary>
    void GetPlayerSprites(Transform trans) {
        for(int i = 0; i < trans.childCount; i++) {
            //PLAYER BODY AND HEAD
            if(trans.GetChild(i).GetComponent<SpriteRenderer>()) {
                SpriteRenderer childSprite = trans.GetChild(i).GetComponent<SpriteRenderer>();
                //ADDING ESSENTIAL COMPONENTS
                _originalOrder.Add(childSprite.sortingOrder);
                _listSprites.Add(childSprite);
            }
            //PLAYER PARTICLE
            if(trans.GetChild(i).GetComponent<ParticleSystemRenderer>()) {
                ParticleSystemRenderer particleSprite = trans.GetChild(i).GetComponent<ParticleSystemRenderer>();
                //ADDING ESSENTIAL COMPONENTS
                _originalParticleOrder.Add(particleSprite.sortingOrder);
                _listParticleSprites.Add(particleSprite);
            }

            //CONTINUE SEARCHING IN HIS CHILD AND IN HIS CHILD CHILD
            if(trans.GetChild(i).childCount > 0) {
                GetPlayerSprites(trans.GetChild(i));
            }
        }
    }
}
