/// <summary>
/// What the screen manager hands to the callbacks of an opened or completed screen.
/// </summary>
public interface IScreen
{
	ScreenName GetScreenName();
}
