/// <summary>
/// Int-backed card categories: Invalid is 4, Blight through TrainRoomAttachment are 5 to 8, and no
/// member has 3.
/// </summary>
public enum CardType:int
{
	Invalid = 4,
	Spell = 0,
	Monster,
	MonsterSpell,
	Blight = 5,
	Junk,
	Equipment,
	TrainRoomAttachment = 8
}
