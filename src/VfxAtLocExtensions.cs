/// <summary>
/// True when a location has every given flag: RoomCenter is Room and all others are Character, so
/// All never matches and None always does.
/// </summary>
public static class VfxAtLocExtensions
{
	public static bool HasAttributes(this VfxAtLoc.Location location, VfxAtLoc.LocAttr attributes)
	{
		VfxAtLoc.LocAttr locationAttributes = location == VfxAtLoc.Location.RoomCenter ? VfxAtLoc.LocAttr.Room : VfxAtLoc.LocAttr.Character;
		return (locationAttributes & attributes) == attributes;
	}
}
