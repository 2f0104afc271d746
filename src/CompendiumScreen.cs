using UnityEngine;

public class CompendiumScreen : UIScreen
{
	public override ScreenName GetScreenName()
	{
		return ScreenName.Compendium;
	}
}
