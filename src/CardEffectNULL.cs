using System.Collections;

/// <summary>
/// Does nothing. As a card's first effect it can hold a target mode for the card; with the param
/// bool set, its targets don't count as the card's last targets.
/// </summary>
[SearchWindowPath("Misc")]
public sealed class CardEffectNULL : CardEffectBase
{
	private bool ignoreLastTarget;

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool),
				new PropDescription("Ignore Last Target", "The next effect is taken as the card's first for its last targets.")
			}
		};
	}

	public override void Setup(CardEffectState cardEffectState)
	{
		ignoreLastTarget = cardEffectState.GetParamBool();
	}

	public bool ShouldIgnoreLastTarget()
	{
		return ignoreLastTarget;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		yield break;
	}
}
