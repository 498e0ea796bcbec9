// The start: the scenes in code (placeholder art). In Unity the scenes and prefabs are editor assets;
// here the host registers them with the stand-in, then loads the world map (scene 0) or, as pressing
// Play in the editor on the stage scene, the stage of one map (scene 1).
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Keen.Scenes
{
    /// <summary>
    /// What the host calls after every StandIn.Reset: Register, then SceneManager.LoadScene(0) or Stage(map).
    /// </summary>
    public static class GameStart
    {
        /// <summary>
        /// Builds the prefabs and room prefabs, and registers the two scenes.
        /// </summary>
        public static void Register()
        {
            Prefabs.Register();
            Rooms.Register();
            StandIn.RegisterScene(0, "WorldMap", WorldMapScene.Build);
            StandIn.RegisterScene(1, "Stage", StageScene.Build);
        }

        /// <summary>
        /// Loads the stage scene on its own with the StageController prefab's map set to map, as the
        /// stage scene's GameManagerCheck then creates the StageController from that prefab.
        /// </summary>
        public static void Stage(int map)
        {
            Prefabs.StageController.GetComponent<StageController>().map = map.ToString();
            SceneManager.LoadScene(1);
        }
    }
}
