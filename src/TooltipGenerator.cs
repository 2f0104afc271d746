using System;
using System.Collections.Generic;

/// <summary>
/// Builds the tooltips of relics and unit triggers.
/// </summary>
public static class TooltipGenerator
{
	[Flags]
	public enum OptionalFlags
	{
		None = 0,
		DynamicInfo = 1,
	}

	public static void GetRelicTooltips(List<TooltipContent> tooltips, RelicState relicState, StatusEffectManager statusEffectManager, SaveManager saveManager, OptionalFlags flags, RelicManager relicManager)
	{
		RelicData relicData = relicState?.GetRelicData();
		if (relicData != null)
		{
			tooltips.Add(new TooltipContent(relicData.GetName(), relicData.GetDescription(), TooltipDesigner.TooltipDesignType.Default, relicData.GetID()));
		}
	}

	/// <summary>
	/// The trigger's keyword as title and its text as body; context names where it shows.
	/// </summary>
	public static void GetCharacterTriggerTooltip(StatusEffectManager statusEffectManager, CharacterTriggerData triggerData, int index, string context, List<TooltipContent> tooltips)
	{
		if (triggerData == null)
		{
			return;
		}
		string descriptionKey = triggerData.GetDescriptionKey();
		string body = string.IsNullOrEmpty(descriptionKey) ? string.Empty : descriptionKey.Localize();
		tooltips.Add(new TooltipContent(triggerData.GetKeywordText(false), body, TooltipDesigner.TooltipDesignType.Default));
	}
}
