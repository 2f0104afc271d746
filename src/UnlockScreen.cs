using UnityEngine;

public class UnlockScreen : UIScreen
{
	public override ScreenName GetScreenName()
	{
		return ScreenName.Unlock;
	}

	public class UnlockDisplayData
	{
		public string title;
		public string description;
		public Sprite icon;
	}
}
