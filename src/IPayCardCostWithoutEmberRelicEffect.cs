/// <summary>
/// Lets a card be paid for with something other than ember.
/// </summary>
public interface IPayCardCostWithoutEmberRelicEffect : IRelicEffect
{
	bool TestRelicEffectPayCardCostWithoutEmber(CardState cardToPlay, RoomState roomState, bool isCurrentlyAffordable, RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);

	void ApplyRelicEffectPayCardCostWithoutEmber(CardState cardToPlay, RoomState roomState, bool isCurrentlyAffordable, RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
