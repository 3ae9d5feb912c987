/// <summary>
/// The flute's songs. The hidden song, the wheel's fourth, is the one that lulls guards to sleep.
/// </summary>
public enum MusicName
{
	Lia,
	Grow,
	DayNight,
	Sleep,
	Hidden = Sleep,
}
