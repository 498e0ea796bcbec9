/*
 * Saves the current game as a one-element list, written with BinaryFormatter to a file under
 * Application.persistentDataPath, and restores it on load. Save and Load build the same path from
 * a name and an extension that defaults to ".lune". Load returns default(T) when the file is
 * absent, which LoadGame turns into an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Keen.SaveLoad {
	public static class SaveLoadManager {
		public static List<GameSave> savedGames = new List<GameSave>();

		public static void SaveGame () {
			savedGames.Clear();
			savedGames.Add(GameSave.CurrentGame);
			Save("savedGames", savedGames);
		}

		public static void LoadGame () {
			// A missing file makes Load return null, which the null branch below replaces with an
			// empty list.
			savedGames = Load<List<GameSave>>("savedGames");

			if (savedGames == null)
			{
				savedGames = new List<GameSave>();
			}
			else if (savedGames.Count > 0)
			{
				// Only the first entry is read back, matching the single entry SaveGame writes.
				GameSave.currentGame = savedGames[0];
			}
		}

		public static bool FileExists (string fileName, string fileExtension = ".lune") {
			return File.Exists(Application.persistentDataPath + "/" + fileName + fileExtension);
		}

		public static void Save (string fileName, object saveData, string fileExtension = ".lune") {
			BinaryFormatter bf = new BinaryFormatter();
			using FileStream file = File.Create(Application.persistentDataPath + "/" + fileName + fileExtension);

			bf.Serialize(file, saveData);
			file.Close();
		}

		public static T Load<T> (string fileName, string fileExtension = ".lune") {
			T data = default(T);

			if (File.Exists(Application.persistentDataPath + "/" + fileName + fileExtension)) {
				BinaryFormatter bf = new BinaryFormatter();
				using FileStream file = File.Open(Application.persistentDataPath + "/" + fileName + fileExtension, FileMode.Open);
				data = (T)bf.Deserialize(file);
				file.Close();
			}

			return data;
		}
	}
}
