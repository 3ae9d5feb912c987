using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Added to a UI button: tells its listeners, with the button's info, when the joypad selects it
/// or the pointer enters it.
/// </summary>
public class TriggerEventJoypad : MonoBehaviour, ISelectHandler, IPointerEnterHandler
{
	public int info;
	public event System.Action<int> select;
	public event System.Action<int> pointerEnter;

	public void OnSelect(BaseEventData eventData)
	{
		if (select != null) select(info);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (pointerEnter != null) pointerEnter(info);
	}
}
