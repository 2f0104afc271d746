using System;

/// <summary>
/// Limits the spawn locations the editor offers for a VfxAtLoc field.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class VfxAtLocAttribute : Attribute
{
	public VfxAtLoc.LocAttr AllowedLocations { get; }

	public bool AllowLooping { get; }

	public bool AllowProjectile { get; }

	public VfxAtLocAttribute(VfxAtLoc.LocAttr allowedLocations, bool allowLooping, bool allowProjectile)
	{
		AllowedLocations = allowedLocations;
		AllowLooping = allowLooping;
		AllowProjectile = allowProjectile;
	}
}
