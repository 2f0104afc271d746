/*
 * Card effect that never runs in preview mode. It asks the card manager and then the monster
 * manager to update the moon-phase player resource, waiting for each to finish before starting the
 * next. If the bool parameter is set, it then walks every living monster and hero, one at a time,
 * so each can update its moon-phase understanding.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public class CardEffectUpdateMoonPhaseResource : CardEffectBase
{
	public override bool CanApplyInPreviewMode => false;

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		yield return coreGameManagers.GetCardManager().UpdateMoonPhasePlayerResource();
		yield return coreGameManagers.GetMonsterManager().UpdateMoonPhasePlayerResource();
		if (cardEffectState.GetParamBool())
		{
			yield return RefreshCharacters(coreGameManagers);
		}
	}

	private IEnumerator RefreshCharacters(ICoreGameManagers coreGameManagers)
	{
		// The list comes from GenericPools and is scoped to this using block, so it must not be
		// kept past the loop. Monsters are added before heroes, so monsters refresh first.
		using (GenericPools.GetList(out List<CharacterState> characters))
		{
			coreGameManagers.GetMonsterManager().AddCharactersToList(characters);
			coreGameManagers.GetHeroManager().AddCharactersToList(characters);
			foreach (CharacterState character in characters)
			{
				if (!character.IsDead)
				{
					yield return character.UpdateMoonPhaseUnderstanding();
				}
			}
		}
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool)] = new PropDescription("Requires Character Refresh", "Only required when the card is actually played. Indicates that a full character refresh is required.", null, false)
		};
	}
}
