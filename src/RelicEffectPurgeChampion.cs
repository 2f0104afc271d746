/// <summary>
/// Removes every champion card from the deck state when asked to purge the starter deck, keeping
/// all other cards.
/// </summary>
public sealed class RelicEffectPurgeChampion : RelicEffectBase, IPurgeDeckRelicEffect
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return PropDescriptions.DisplayNone;
    }

    public void PurgeStarterDeck(RelicEffectParams relicEffectParams)
    {
        relicEffectParams.saveManager.GetDeckState().RemoveAll(card => card.IsChampionCard());
    }
}
