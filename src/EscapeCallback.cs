/// <summary>
/// Called when the player skips a cutscene or an animation.
/// </summary>
public delegate void EscapeCallback(string info);
