using UnityEngine;

public class CheatScreen : UIScreen
{
	public override ScreenName GetScreenName()
	{
		return ScreenName.Cheat;
	}
}
