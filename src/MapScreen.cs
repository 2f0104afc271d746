using UnityEngine;

public class MapScreen : UIScreen
{
	public override ScreenName GetScreenName()
	{
		return ScreenName.Map;
	}

	public enum BranchSelection
	{
		Left,
		Right,
	}
}
