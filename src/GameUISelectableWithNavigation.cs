/// <summary>
/// A selectable that keyboard and controller navigation can move to.
/// </summary>
public class GameUISelectableWithNavigation : GameUISelectable
{
	public bool IsCurrentlySelected()
	{
		return InputManager.Inst != null && ReferenceEquals(InputManager.Inst.GetSelectedGameUIComponent(), this);
	}

	/// <summary>
	/// Without a pointer, the highlighted element is the selected one.
	/// </summary>
	public bool IsCurrentlyHighlighted()
	{
		return IsCurrentlySelected();
	}
}
