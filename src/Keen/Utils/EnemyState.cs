/*
 * Saved state of one enemy, stored in SerializableRoom.enemies with its active flag, position and
 * remaining life.
 */
namespace Keen.Utils {
    [System.Serializable]
    public struct EnemyState {
        public bool isActive;
        public float xPos;
        public float yPos;
        public float currentLife;

        public EnemyState(bool isActive, float xPos, float yPos, float currentLife) {
            this.isActive = isActive;
            this.xPos = xPos;
            this.yPos = yPos;
            this.currentLife = currentLife;
        }
    }
}
