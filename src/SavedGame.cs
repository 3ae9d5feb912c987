using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The player's data: story flags, dialogs said, inventory and collections, the hero and the
/// controls. Written and read by SaveLoadManager with BinaryFormatter, so every part is
/// serializable. Get() gives the save in play, SaveLoadManager's current save.
/// </summary>
[Serializable]
public class SavedGame
{
	/// <summary>
	/// A position BinaryFormatter can write, as Vector3 is not serializable.
	/// </summary>
	[Serializable]
	public struct Position
	{
		public float x, y, z;

		public static implicit operator Vector3(Position p) { return new Vector3(p.x, p.y, p.z); }
		public static implicit operator Position(Vector3 v) { return new Position { x = v.x, y = v.y, z = v.z }; }

		public string ToString(string format) { return ((Vector3)this).ToString(format); }
		public override string ToString() { return ((Vector3)this).ToString(); }
	}

	public Dictionary<string, string> story = new Dictionary<string, string>();
	public Dictionary<string, string> dialogs = new Dictionary<string, string>();
	public Dictionary<string, string> items = new Dictionary<string, string>();
	public Dictionary<string, int> inventory = new Dictionary<string, int>();
	public Dictionary<string, int> flowers = new Dictionary<string, int>();
	public Dictionary<string, int> soldFlowers = new Dictionary<string, int>();
	public Dictionary<string, int> animals = new Dictionary<string, int>();
	public Dictionary<string, int> paintings = new Dictionary<string, int>();
	public Dictionary<string, int> mechanics = new Dictionary<string, int>();

	public HeroSaveData hero = new HeroSaveData();
	public ControlSaveData controls = new ControlSaveData();
	public MenuSaveData menu = new MenuSaveData();

	public string level = string.Empty;
	public float playedTime;
	public Position playerPosition;
	public string saveName;

	public SavedGame()
	{
		ReInitName();
	}

	public static SavedGame Get()
	{
		return SaveLoadManager.Get().GetCurrentSave();
	}

	/// <summary>
	/// Each slot gets its own file in the working directory.
	/// </summary>
	public void ReInitName()
	{
		saveName = "save" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".sav";
	}

	/// <summary>
	/// Back to a new game's data; the file name is kept.
	/// </summary>
	public void Clear()
	{
		story.Clear();
		dialogs.Clear();
		items.Clear();
		inventory.Clear();
		flowers.Clear();
		soldFlowers.Clear();
		animals.Clear();
		paintings.Clear();
		mechanics.Clear();
		hero = new HeroSaveData();
		controls = new ControlSaveData();
		menu = new MenuSaveData();
		level = string.Empty;
		playedTime = 0;
		playerPosition = Vector3.zero;
	}

	/// <summary>
	/// A copy that shares nothing with this save.
	/// </summary>
	public SavedGame Clone()
	{
		return GenericUtils.DeepClone(this);
	}

	/// <summary>
	/// Takes the level in play and the hero's position into the save.
	/// </summary>
	public void PreSaveUpdate()
	{
		if (MasterManager.player)
		{
			string currentLevel = Utils.GetCurrentLevel();
			if (currentLevel != string.Empty)
			{
				level = currentLevel;
			}
			playerPosition = MasterManager.player.transform.position;
		}
	}

	/// <summary>
	/// Called once the saved level is loaded: puts the hero back where it was saved.
	/// </summary>
	public void PostLoadUpdate()
	{
		if (MasterManager.player)
		{
			MasterManager.player.transform.position = playerPosition;
		}
	}
}
