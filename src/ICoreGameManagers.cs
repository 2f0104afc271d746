/*
 * Extends the run-level getters with combat, hero, monster, room and card managers and hand UI.
 */
using LansaLix;

public interface ICoreGameManagers : IGameRunManagers, IHasUnityObjectNullCheck
{
	CombatManager GetCombatManager();
	HeroManager GetHeroManager();
	MonsterManager GetMonsterManager();
	RoomManager GetRoomManager();
	CardManager GetCardManager();
	HandUI GetHandUI();
}
