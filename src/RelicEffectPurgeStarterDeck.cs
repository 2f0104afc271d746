/// <summary>
/// Removes every non-champion card from the deck state, so only champion cards remain after the
/// starter deck purge.
/// </summary>
public sealed class RelicEffectPurgeStarterDeck : RelicEffectBase, IPurgeDeckRelicEffect
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return PropDescriptions.DisplayNone;
    }

    public void PurgeStarterDeck(RelicEffectParams relicEffectParams)
    {
        relicEffectParams.saveManager.GetDeckState().RemoveAll(card => !card.IsChampionCard());
    }
}
