/*
 * Shows one of three child visuals for a map checkpoint and keeps its state in the map
 * controller's saved checkpoint list. Awake clones the three assigned prefabs under this object.
 * Start registers the checkpoint with InteractionsManager, then either adds a new record keyed by
 * position, map and room or adopts the state already stored. SetCheckpointState switches the
 * visible child and writes the state back into that stored record.
 */
using System;
using UnityEngine;
using Keen.Map;
using Keen.Utils;

public class CheckpointElement : MonoBehaviour
{
    private Transform _Transform;

    private MapController mapController;

    private CheckpointState currentState = new CheckpointState();

    public CheckpointStateSerializable currentCheckpoint;

    private SerializableCheckpoints CheckpointControl;

    public GameObject CheckpointUncollected;
    public GameObject CheckpointInactive;
    public GameObject CheckpointActive;

    private bool onTop;

    void Awake()
    {
        _Transform = transform;

        // The prefab references are replaced by their clones, so later SetActive calls act on
        // these children and not on the assets.
        CheckpointActive =
            Instantiate(CheckpointActive, Vector3.zero, Quaternion.identity);
        CheckpointInactive =
            Instantiate(CheckpointInactive, Vector3.zero, Quaternion.identity);
        CheckpointUncollected =
            Instantiate(CheckpointUncollected, Vector3.zero, Quaternion.identity);

        CheckpointActive.transform.SetParent(_Transform, false);
        CheckpointInactive.transform.SetParent(_Transform, false);
        CheckpointUncollected.transform.SetParent(_Transform, false);
    }

    void Start()
    {
        // Skipped when ChangeGlowOrder has already applied the top order before Start, so that the
        // raised order is not overwritten here.
        if (!onTop)
        {
            UtilsFunctions.FixedChangeOrder(_Transform.localPosition.y, CheckpointActive);
            UtilsFunctions.FixedChangeOrder(_Transform.localPosition.y, CheckpointInactive);
            UtilsFunctions.FixedChangeOrder(_Transform.localPosition.y, CheckpointUncollected);
        }

        InteractionsManager.instance.AddCheckpoint(this);
        mapController = GameManager.instance._MapController;

		currentCheckpoint = new CheckpointStateSerializable(currentState, _Transform.localPosition.x, _Transform.localPosition.y, 
		                                                    int.Parse(mapController.getCurrentMap()), mapController.getCurrentRoom());

        CheckpointControl = mapController._Checkpoints;

        // Add returns false when an equal record is already stored, and the stored state then
        // takes precedence over the fresh one.
        if (!CheckpointControl.Add(currentCheckpoint))
        {
            currentCheckpoint.State =
                CheckpointControl._Checkpoints[CheckpointControl.FindIndex(currentCheckpoint)].State;
            SetCheckpointState(currentCheckpoint.State);
        }
        else
        {
            SetCheckpointState(CheckpointState.Uncollected);
        }
    }

    public void ChangeGlowOrder(string layerName)
    {
        for (int j = 0; j < transform.childCount; j++)
        {
            Transform child = transform.GetChild(j);

            if (layerName == "Top")
            {
                UtilsFunctions.FixedChangeOrder(_Transform.position.y, child, 250);
                onTop = true;
            }
            else
            {
                UtilsFunctions.FixedChangeOrder(_Transform.position.y, child);
                onTop = false;
            }
        }
    }


    /// <summary>
    /// Only moves Active to Inactive; Uncollected and Inactive checkpoints are left as they are.
    /// </summary>
    public void ToggleState()
    {
        if (currentState == CheckpointState.Active)
        {
            SetCheckpointState(CheckpointState.Inactive);
        }
    }


    /// <summary>
    /// Just sets and updates the visuals for the Checkpoint. Doesn't override the CheckpointStateSerializable
    /// </summary>
    /// <param name="State">Object State to Set</param>
    public bool SetCheckpointState(CheckpointState State)
    {
        // Returning false on an unchanged state also skips the write-back below.
        if (State == currentState)
        {
            return false;
        }

        CheckpointActive.SetActive((State == CheckpointState.Active));
        CheckpointInactive.SetActive((State == CheckpointState.Inactive));
        CheckpointUncollected.SetActive((State == CheckpointState.Uncollected));

        currentState = State;

        // The record is looked up again by FindIndex on every call, so the stored entry stays in
        // step with currentState.
        CheckpointControl._Checkpoints[CheckpointControl.FindIndex(currentCheckpoint)].State = currentState;
        return true;
    }
}
