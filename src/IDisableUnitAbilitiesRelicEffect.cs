/// <summary>
/// Marks a relic under which no unit ability can be activated.
/// </summary>
public interface IDisableUnitAbilitiesRelicEffect : IRelicEffect
{
}
