using UnityEngine;

public class GameScreen : UIScreen
{
	public override ScreenName GetScreenName()
	{
		return ScreenName.Game;
	}
}
