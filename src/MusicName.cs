/// <summary>
/// The flute's songs.
/// </summary>
public enum MusicName
{
	Lia,
	Grow,
	DayNight,
	Sleep,
	Hidden,
}
