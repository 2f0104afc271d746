/// <summary>
/// Marks a component that sits beside a selectable and is found through it.
/// </summary>
public interface IGameUISubComponent
{
}
