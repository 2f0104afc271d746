/*
 * Changes the dragon's hoard held by the save manager by the amount GetHoardChange returns.
 * Subclasses override that method to work out the amount another way.
 */
using System.Collections;

/// <summary>
/// Adds the param int (taken away when negative) to the dragon's hoard.
/// </summary>
[SearchWindowPath("Misc")]
public class CardEffectAdjustDragonsHoard : CardEffectBase, IDragonsHoardCardEffect
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt),
				new PropDescription("Hoard Change", "If negative, takes from the hoard")
			}
		};
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		SaveManager saveManager = coreGameManagers.GetSaveManager();
		// This is a read-add-write with no clamp in this code; for example, a hoard of 10 with a
		// change of -3 becomes 7.
		saveManager.SetDragonsHoard(saveManager.GetDragonsHoard() + GetHoardChange(cardEffectState, cardEffectParams));
		yield break;
	}

	/// <summary>
	/// By default the amount is the raw param int, with no card upgrades applied.
	/// </summary>
	protected virtual int GetHoardChange(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
	{
		return cardEffectState.GetParamInt();
	}
}
