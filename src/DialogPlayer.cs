using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the dialogs of the table Texts/dialogs (see Dialog): shows each line's character, avatar
/// and text in the dialog UI, steps on Fire1, proposes the activated answers, runs the actions of
/// the line or answer taken, and records every line said in SavedGame.dialogs.
/// Actions are space-separated: "Money n", "Story key", "LoadLevel level",
/// "LoadLevelFrom level spawn", "Mission name", "MissionComplete name", "Item name", "Apple n",
/// "SellFlowers" (the flowers not yet sold, at MasterManager.flowerPrices);
/// other words (Move, EnableBob...) are left to the callback.
/// </summary>
public class DialogPlayer : MonoBehaviour
{
	public delegate void Callback(Dialog dialog);

	private const string dialogTable = "Texts/dialogs";

	private Dialog dialog;
	private Callback callback;
	private bool playing;
	private int playFrame;

	public void Init()
	{
		dialog = new Dialog();
		dialog.LoadFromString(((TextAsset)Resources.Load(dialogTable)).text);
	}

	public void SetCallback(Callback c)
	{
		callback = c;
	}

	public bool IsPlaying()
	{
		return playing;
	}

	/// <summary>
	/// A line whose only next has no answer key goes on by itself, on Fire1.
	/// </summary>
	public bool IsProposingAnswers()
	{
		return playing && dialog.GetAnswersCount() > 0 && dialog.GetAnswerKey(0) != string.Empty;
	}

	public void Play(string dialogKey)
	{
		Play(dialogKey, false);
	}

	public void Play(string dialogKey, bool pause)
	{
		if (playing)
		{
			return;
		}
		dialog.SetCurrentKey(dialogKey);
		if (dialog.GetCurrentKey() != dialogKey)
		{
			Debug.LogError("No dialog " + dialogKey);
			return;
		}
		Debug.Log("Play dialog " + dialogKey);
		playing = true;
		playFrame = Time.frameCount;
		GameManager.SetDialogInGameState(pause);
		UIManager.Get().ShowDialogPanel();
		ShowLine();
	}

	/// <summary>
	/// i is the answer's place among those shown.
	/// </summary>
	public void SelectAnswer(int i)
	{
		List<int> shown = dialog.GetActivatedAnswerIndices();
		if (!IsProposingAnswers() || i < 0 || i >= shown.Count)
		{
			return;
		}
		if (GetPrice(dialog.GetAnswerAction(shown[i])) > SavedGame.Get().hero.money)
		{
			return;
		}
		Step(shown[i]);
	}

	void Update()
	{
		if (!playing)
		{
			return;
		}
		if (IsProposingAnswers())
		{
			UIManager.Get().SetAnswerNb(dialog.GetActivatedAnswerIndices().Count);
		}
		else if (Time.frameCount > playFrame && MasterManager.input.GetButtonDown("Fire1"))
		{
			Step(0);
		}
	}

	private void ShowLine()
	{
		UIManager ui = UIManager.Get();
		Localization localization = MasterManager.Get().globalLocalization;
		string character = dialog.GetCharacter();

		ui.characterName.text = localization.GetLine(character);
		ui.dialogLine.text = localization.GetLine(dialog.GetLineKey());
		ui.avatar.sprite = ui.GetAvatarSprite(character);

		List<int> shown = dialog.GetActivatedAnswerIndices();
		int n = IsProposingAnswers() ? shown.Count : 0;
		ui.SetAnswerNb(n);
		for (int i = 0; i < n; i++)
		{
			string action = dialog.GetAnswerAction(shown[i]);
			ui.SetAnswer(i, localization.GetLine(dialog.GetAnswerKey(shown[i])), GetPrice(action), action.Contains("Apple") ? "apple" : string.Empty);
		}
	}

	/// <summary>
	/// Takes answer n of the current line: records the line as said (it has been shown and left),
	/// then its actions, the callback, and the next line or the end.
	/// </summary>
	private void Step(int n)
	{
		string key = dialog.GetCurrentKey();
		SavedGame.Get().dialogs[key] = "Said";
		RunActions(dialog.GetAction(n));
		if (callback != null)
		{
			callback(dialog);
		}
		if (dialog.Next(n) && dialog.GetCurrentKey() != key)
		{
			playFrame = Time.frameCount;
			ShowLine();
		}
		else
		{
			Stop();
		}
	}

	private void Stop()
	{
		playing = false;
		UIManager.Get().SetAnswerNb(0);
		UIManager.Get().CloseDialogPanel();
		if (GameManager.GetInGameState() == GameManager.InGameState.Dialog)
		{
			GameManager.SetPlayInGameState();
		}
	}

	/// <summary>
	/// What an action costs: the money it takes away.
	/// </summary>
	private static int GetPrice(string action)
	{
		string[] words = action.Split(' ');
		int price = 0;
		for (int i = 0; i + 1 < words.Length; i++)
		{
			int money;
			if (words[i] == "Money" && int.TryParse(words[i + 1], out money) && money < 0)
			{
				price -= money;
			}
		}
		return price;
	}

	private void RunActions(string action)
	{
		string[] words = action.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
		HeroSaveData hero = SavedGame.Get().hero;
		for (int i = 0; i < words.Length; i++)
		{
			string arg = i + 1 < words.Length ? words[i + 1] : string.Empty;
			switch (words[i])
			{
				case "Money":
					hero.money += int.Parse(arg);
					i++;
					break;
				case "Story":
					SavedGame.Get().story[arg] = "Done";
					i++;
					break;
				case "LoadLevel":
					StoryManager.Get().LoadLevel(arg);
					i++;
					break;
				case "LoadLevelFrom":
					StoryManager.Get().LoadLevel(arg, i + 2 < words.Length ? words[i + 2] : null);
					i += 2;
					break;
				case "Mission":
					hero.EnableMission(arg);
					i++;
					break;
				case "MissionComplete":
					hero.MissionComplete(arg);
					i++;
					break;
				case "Item":
					hero.EnableItem(arg);
					i++;
					break;
				case "SellFlowers":
					hero.money += Utils.GetFlowerPrice();
					foreach (KeyValuePair<string, int> flower in SavedGame.Get().flowers)
					{
						SavedGame.Get().soldFlowers[flower.Key] = flower.Value;
					}
					break;
				case "Apple":
					hero.EnableItem(ItemName.Apple);
					hero.items[(int)ItemName.Apple].ammo = Mathf.Clamp(hero.items[(int)ItemName.Apple].ammo + int.Parse(arg), 0, hero.items[(int)ItemName.Apple].ammoMax);
					i++;
					break;
			}
		}
	}
}
