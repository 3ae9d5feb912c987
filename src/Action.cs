/// <summary>
/// The hero's context action, offered by what it stands beside.
/// </summary>
public enum Action
{
	None,
	Save,
	Speak,
	Look,
	OpenDoor,
	OpenDoorFromOtherSide,
	OpenSwitch,
	ActivateEnergySource,
	OpenChest,
	Turtle,
	LoadLevel,
	Swim,
}
