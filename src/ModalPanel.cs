using UnityEngine;

/// <summary>
/// The modal question panel of the menus; there is one in the UI.
/// </summary>
public class ModalPanel : MonoBehaviour
{
	public GameObject modalPanelObject;

	private static ModalPanel modalPanel;

	public static ModalPanel Instance()
	{
		if (!modalPanel)
		{
			modalPanel = FindObjectOfType(typeof(ModalPanel)) as ModalPanel;
			if (!modalPanel)
				Debug.LogError("There needs to be one active ModalPanel script on a GameObject in your scene.");
		}
		return modalPanel;
	}

	public void ClosePanel()
	{
		modalPanelObject.SetActive(false);
	}
}
