/// <summary>
/// One effect of a relic. RelicState creates it from the class name its RelicEffectData holds, and
/// RelicManager calls it through the timing interfaces it implements.
/// </summary>
public interface IRelicEffect
{
	/// <summary>
	/// Whether the effect also runs while the game previews a card play.
	/// </summary>
	bool CanApplyInPreviewMode { get; }

	bool CanShowNotifications { get; }

	void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData);

	bool AreConditionsTrue(CardStatistics cardStatistics);

	string GetRelicDataId();
}
