/// <summary>
/// The groups the relic effect editor sorts effect classes into.
/// </summary>
public enum RelicEffectFieldGroup
{
	CardAddGiveRemove
}
