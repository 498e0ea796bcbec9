/*
 * Returns the first AudioRoom whose Name equals roomName exactly, or null when none matches.
 */
using UnityEngine;

using Audio = Keen.Utils.Audio;

public class SoundMapManager : MonoBehaviour {

    public Keen.Utils.AudioRoom[] AudioRooms;

    public Keen.Utils.AudioRoom? GetAudio(string roomName)
    {
        for (int i = 0; i < AudioRooms.Length; i++)
        {
            if (AudioRooms[i].Name == roomName)
                return AudioRooms[i];
        }
        return null;
    }
}
