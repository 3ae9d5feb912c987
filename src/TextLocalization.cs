using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Beside a UI Text: shows its key's line in the selected language, and again whenever UIManager
/// updates the localization.
/// </summary>
public class TextLocalization : MonoBehaviour
{
	public string key;

	void Start()
	{
		UIManager.Get().AddTextLocalization(this);
		UpdateLocalization();
	}

	public void SetText(string newKey)
	{
		key = newKey;
		UpdateLocalization();
	}

	public void UpdateLocalization()
	{
		Localization localization = MasterManager.Get().globalLocalization;
		Text text = GetComponent<Text>();
		if (localization != null && text != null && !string.IsNullOrEmpty(key))
		{
			text.text = localization.GetLine(key);
		}
	}
}
