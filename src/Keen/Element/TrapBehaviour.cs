using UnityEngine;
using Keen.Enemy;

namespace Keen.Element
{
    /// <summary>
    /// A trap left by an enemy. It lasts maxTurn of the hero's moves, then its owner removes it.
    /// </summary>
    public class TrapBehaviour : MonoBehaviour
    {
        public int currentTurn;
        public int maxTurn;

        private EnemyBehaviour _owner;

        public void SetParent(EnemyBehaviour owner)
        {
            _owner = owner;
        }

        public void UpdateTurn()
        {
            currentTurn++;
        }

        /// <summary>
        /// Removed here rather than in UpdateTurn, so the owner's trap list does not change while
        /// UpdateTrapTurn walks it.
        /// </summary>
        void LateUpdate()
        {
            if (currentTurn >= maxTurn && _owner != null)
            {
                enabled = false;
                _owner.StartCoroutine(_owner.RemoveTrap(gameObject));
            }
        }
    }
}
