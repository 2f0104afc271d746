/*
 * Named dialogue slots; None is 0 and the rest follow in declaration order.
 */
namespace LansaLix {
	public enum DialogueSlotType {
		None,
		AChanceEncounter,
		TheThirdRail,
		TheDistantCliffs,
		GatheringAtThePyre,
	};
}
