/// <summary>
/// The unit's attack equals its health; the card shows its health as its damage.
/// </summary>
public sealed class StatusEffectEqualizerState : StatusEffectState
{
	public const string StatusEffectId = "equalizer";
}
