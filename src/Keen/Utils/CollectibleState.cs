namespace Keen.Utils {
    /// <summary>
    /// isActive is whether the collectible was picked.
    /// </summary>
    [System.Serializable]
    public struct CollectibleState {
        public bool isActive;
        public float xPos;
        public float yPos;

        public CollectibleState(bool isActive, float xPos, float yPos) {
            this.isActive = isActive;
            this.xPos = xPos;
            this.yPos = yPos;
        }
    }
}
