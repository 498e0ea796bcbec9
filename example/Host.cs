using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Keen.HUD;
using Keen.Map;
using Keen.Utils;

namespace Keen.Example
{
    /// <summary>
    /// What the Unity player does for the game and no more: a fresh start (as a domain reload
    /// would give), the data folder, the first scene, key presses and frames. It also reads back
    /// what a player would see, as one status line.
    /// </summary>
    public class Host
    {
        /// <summary>Frames without a change before the game counts as settled, and the most to wait.</summary>
        const int QuietFrames = 150, MaxFrames = 3600;

        /// <summary>
        /// Loads the world map, or with a map number the stage of that map, and runs until it settles.
        /// </summary>
        public void Start(int map, string dataFolder)
        {
            ReloadGameStatics();
            StandIn.Reset();
            Directory.CreateDirectory(dataFolder);
            StandIn.DataPath = dataFolder;
            Scenes.GameStart.Register();
            if (map < 0)
                SceneManager.LoadScene(0);
            else
                Scenes.GameStart.Stage(map);
            Settle();
        }

        /// <summary>
        /// Presses a key (a KeyCode name, case-insensitive; "+" joins keys held together, as in
        /// LeftControl+R), releases it on the next frame and runs until the game settles.
        /// </summary>
        public void Press(string keyName)
        {
            List<KeyCode> keys = new List<KeyCode>();
            foreach (string part in keyName.Split('+'))
            {
                KeyCode key;
                if (!Enum.TryParse(part.Trim(), true, out key) || int.TryParse(part.Trim(), out _))
                    throw new ArgumentException("unknown key: " + part);
                keys.Add(key);
            }
            foreach (KeyCode key in keys)
                StandIn.Press(key);
            StandIn.RunFrame();
            foreach (KeyCode key in keys)
                StandIn.Release(key);
            Settle();
        }

        /// <summary>Runs frames until neither the status nor the hero and camera have changed for a while.</summary>
        public void Settle()
        {
            string last = null;
            int quiet = 0;
            for (int i = 0; i < MaxFrames && quiet < QuietFrames; i++)
            {
                StandIn.RunFrame();
                string now = Status() + Motion();
                quiet = now == last ? quiet + 1 : 0;
                last = now;
            }
        }

        /// <summary>Runs the given number of frames.</summary>
        public void Frames(int count)
        {
            StandIn.RunFrames(count);
        }

        /// <summary>
        /// One line: the scene, the map and room, the hero's tile, the HUD (lives, keys,
        /// elements), the moves of the mission and the screens shown.
        /// </summary>
        public string Status()
        {
            Scene scene = SceneManager.GetActiveScene();
            StringBuilder line = new StringBuilder("scene " + scene.buildIndex + " " + scene.name);

            GameObject mapObject = GameObject.Find("MapController");
            if (mapObject)
            {
                MapController map = mapObject.GetComponent<MapController>();
                line.Append(" | map " + map.getCurrentMap() + " room " + map.roomLevel);
                GameObject hero = GameObject.FindWithTag("Player");
                if (hero)
                    line.Append(" | hero " + Tile(hero.transform.position));
                GameObject canvas = GameObject.Find("CanvasManager");
                HUDController hud = canvas ? canvas.GetComponent<HUDController>() : null;
                if (hud)
                    line.Append(" | lives " + hud.lives.text + " keys " + hud.keys.text + " elements " + hud._itemsController.elements.text);
                if (MissionsManager.Instance != null)
                    line.Append(" | moves " + MissionsManager.Instance.Moved);
            }
            else
            {
                UnityEngine.EventSystems.EventSystem events = UnityEngine.EventSystems.EventSystem.current;
                if (events && events.currentSelectedGameObject)
                    line.Append(" | focus " + events.currentSelectedGameObject.name);
                GameObject worldObject = GameObject.Find("WorldMapManager");
                WorldMapManager world = worldObject ? worldObject.GetComponent<WorldMapManager>() : null;
                if (world)
                {
                    List<string> unlocked = new List<string>();
                    foreach (ButtonLevelScript button in world.buttons)
                        if (button.GetComponent<UnityEngine.UI.Image>().sprite == world.buttonUnlockedPF.GetComponent<UnityEngine.UI.Image>().sprite)
                            unlocked.Add(button.name);
                    line.Append(" | unlocked " + string.Join(",", unlocked));
                    GameObject intro = GameObject.Find("Canvas/Intro/Background");
                    if (intro)
                        line.Append(" | intro logos " + intro.transform.Find("Logo1").GetComponent<UnityEngine.UI.Image>().color.a.ToString("0.0") + "/" + intro.transform.Find("Logo2").GetComponent<UnityEngine.UI.Image>().color.a.ToString("0.0"));
                    if (GameObject.Find("Canvas/Title"))
                        line.Append(" | title");
                    if (world.showingBriefering)
                        line.Append(" | briefing " + world.buttons[world.currentIndex].boxStage.transform.Find("TextName").GetComponent<UnityEngine.UI.Text>().text);
                }
            }

            line.Append(" | screen " + Screens());
            return line.ToString();
        }

        /// <summary>The names of the active screens under CanvasManager/Canvas/Screens (not the HUD, dialogs without panels skipped).</summary>
        static string Screens()
        {
            GameObject screens = GameObject.Find("CanvasManager/Canvas/Screens");
            List<string> shown = new List<string>();
            if (screens)
            {
                foreach (Transform screen in screens.transform)
                {
                    if (!screen.gameObject.activeInHierarchy || screen.name == "HUD")
                        continue;
                    if (screen.GetComponent<Keen.Screen.DialogScreen>() && !ShowsPanel(screen))
                        continue;
                    shown.Add(screen.name);
                }
            }
            if (GameObject.Find("PauseScreen/Menu"))
                shown.Add("Pause");
            if (GameObject.Find("FakePlayer"))
                shown.Add("Minimap");
            return shown.Count == 0 ? "-" : string.Join(",", shown);
        }

        static bool ShowsPanel(Transform screen)
        {
            foreach (Transform panel in screen)
                if (panel.gameObject.activeInHierarchy)
                    return true;
            return false;
        }

        static string Motion()
        {
            GameObject hero = GameObject.FindWithTag("Player");
            Camera camera = Camera.main;
            StringBuilder texts = new StringBuilder();
            GameObject canvas = GameObject.Find("Canvas");
            if (canvas)
                foreach (UnityEngine.UI.Text text in canvas.GetComponentsInChildren<UnityEngine.UI.Text>())
                    texts.Append(text.text);
            Keen.Sound.SoundManager sound = Keen.Sound.SoundManager.instance;
            if (sound && sound.themeSource.clip)
                texts.Append(sound.themeSource.clip.name);
            return (hero ? hero.transform.position.ToString() : "") + (camera ? camera.transform.position.ToString() : "") + Time.timeScale + texts;
        }

        /// <summary>The hero's cell in the room: column 0..14 from the left, row 0..8 from the top.</summary>
        static string Tile(Vector3 position)
        {
            return "(" + (Mathf.RoundToInt(position.x) + 7) + "," + (4 - Mathf.RoundToInt(position.y)) + ")";
        }

        /// <summary>The game's static fields as they were before it first ran in this process.</summary>
        static Dictionary<FieldInfo, object> initialStatics;

        /// <summary>
        /// Puts every static field of the game back to the value it had before the game first ran,
        /// as the Unity player's fresh start does, so one process can start the game more than once.
        /// Lists are copied, so what the game added to them is not kept.
        /// </summary>
        static void ReloadGameStatics()
        {
            bool first = initialStatics == null;
            if (first)
            {
                initialStatics = new Dictionary<FieldInfo, object>();
                foreach (Type type in typeof(GameManager).Assembly.GetTypes())
                {
                    if (type.IsGenericTypeDefinition)
                        continue;
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.IsLiteral && !field.IsInitOnly)
                            initialStatics[field] = Copy(field.GetValue(null));
                }
                foreach (Type singleton in new[] { typeof(Singleton<Keen.Sound.SoundManager>) })
                    foreach (FieldInfo field in singleton.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        initialStatics[field] = null;
                return;
            }
            foreach (KeyValuePair<FieldInfo, object> entry in initialStatics)
                entry.Key.SetValue(null, Copy(entry.Value));
        }

        static object Copy(object value)
        {
            if (value is System.Collections.IList && !(value is Array))
                return Activator.CreateInstance(value.GetType(), value);
            return value;
        }
    }
}
