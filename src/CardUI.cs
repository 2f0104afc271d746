using UnityEngine;

public class CardUI : MonoBehaviour
{
	public enum CardUIState
	{
		Hand,
		FaceDown,
		HandDiscardCard,
		HandDuplicateCard,
	}

	public enum MasteryType
	{
		None,
		Mastered,
	}

	public class StateParams
	{
		public CardUIState uiState;
		public CardState cardState;
		public CardStatistics cardStats;
		public MonsterManager monsterManager;
		public HeroManager heroManager;
		public RelicManager relicManager;
	}
}
