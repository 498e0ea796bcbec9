using System.Collections.Generic;

namespace Keen.Utils {
    /// <summary>
    /// Every checkpoint met so far, each once (by value).
    /// </summary>
    [System.Serializable]
    public class SerializableCheckpoints {
        public List<CheckpointStateSerializable> _Checkpoints;

        public SerializableCheckpoints() {
            _Checkpoints = new List<CheckpointStateSerializable>();
        }

        /// <summary>
        /// False when the checkpoint is already in the list.
        /// </summary>
        public bool Add(CheckpointStateSerializable checkpoint) {
            if(_Checkpoints == null) {
                _Checkpoints = new List<CheckpointStateSerializable>();
            }
            if(_Checkpoints.Contains(checkpoint)) {
                return false;
            }
            _Checkpoints.Add(checkpoint);
            return true;
        }

        public int FindIndex(CheckpointStateSerializable checkpoint) {
            return _Checkpoints.IndexOf(checkpoint);
        }

        /// <summary>
        /// Turns every other active checkpoint inactive, so only the given one stays active.
        /// </summary>
        public void ResetAll(CheckpointStateSerializable checkpoint) {
            for(int i = 0; i < _Checkpoints.Count; i++) {
                if(!_Checkpoints[i].Equals(checkpoint) && _Checkpoints[i].State == CheckpointState.Active) {
                    _Checkpoints[i].State = CheckpointState.Inactive;
                }
            }
        }
    }
}
