using System.Collections.Generic;

/// <summary>
/// The tooltips that explain a unit: one for each status effect on it, with the effect's id.
/// </summary>
public static class CharacterTooltipHelper
{
	public static List<(TooltipContent, string)> GetAdditionalTooltipContents(CharacterState characterState, bool includeStatusEffects, StatusEffectManager statusEffectManager, SaveManager saveManager, CovenantData covenantData)
	{
		List<(TooltipContent, string)> contents = new List<(TooltipContent, string)>();
		if (characterState == null || !includeStatusEffects)
		{
			return contents;
		}
		List<CharacterState.StatusEffectStack> stacks = new List<CharacterState.StatusEffectStack>();
		characterState.GetStatusEffects(ref stacks);
		foreach (CharacterState.StatusEffectStack stack in stacks)
		{
			string statusId = stack.State.GetStatusId();
			contents.Add((new TooltipContent($"{statusId} {stack.Count}", string.Empty, TooltipDesigner.TooltipDesignType.Default, statusId, true), statusId));
		}
		return contents;
	}
}
