using System.Text;

/// <summary>
/// Pieces of a card's text: traits and abilities, status effects, upgrade highlights.
/// </summary>
public static class CardTextHelper
{
	private const string HighlightTextTag = "upgradeHighlight";
	private const string TempHighlightTextTag = "tempUpgradeHighlight";

	/// <summary>
	/// Traits and abilities follow each other on one line, separated by a space.
	/// </summary>
	public static void AppendCardTraitOrAbility(StringBuilder stringBuilder, string text)
	{
		if (string.IsNullOrWhiteSpace(text))
		{
			return;
		}
		if (stringBuilder.Length > 0 && !char.IsWhiteSpace(stringBuilder[stringBuilder.Length - 1]))
		{
			stringBuilder.Append(' ');
		}
		stringBuilder.Append(text.Trim());
	}

	/// <summary>
	/// Wraps the text in the upgrade highlight tag (the temporary one for a temporary upgrade)
	/// when tags are used.
	/// </summary>
	public static string FormatTextAsUpgrade(string text, bool isTempModifier, bool useUpgradeHighlightTextTags)
	{
		if (!useUpgradeHighlightTextTags || string.IsNullOrEmpty(text))
		{
			return text;
		}
		string tag = isTempModifier ? TempHighlightTextTag : HighlightTextTag;
		return $"<{tag}>{text}</{tag}>";
	}

	public static void SetUnupgradedStatusEffectText(CardState cardState, StringBuilder stringBuilder, StatusEffectStackData statusEffect)
	{
		SetUnupgradedStatusEffectText(cardState, stringBuilder, statusEffect, out bool _, true);
	}

	/// <summary>
	/// Appends the status effect as the card shows it; hidden status effects show nothing. Unless
	/// duality was already applied to the count, a card with duality shows the doubled stacks.
	/// </summary>
	public static void SetUnupgradedStatusEffectText(CardState cardState, StringBuilder stringBuilder, StatusEffectStackData statusEffect, out bool statusApplied, bool dualityAlreadyApplied)
	{
		statusApplied = false;
		if (IsHidden(statusEffect.statusId))
		{
			return;
		}
		int count = statusEffect.count;
		if (!dualityAlreadyApplied && cardState != null && cardState.HasDualityStatusEffect() && StatusEffectDualityState.IsStatusEffectedByDuality(statusEffect.statusId, AllGameManagers.Instance?.GetStatusEffectManager()))
		{
			count *= 2;
		}
		AppendCardTraitOrAbility(stringBuilder, GetStatusEffectText(statusEffect.statusId, count));
		statusApplied = true;
	}

	/// <summary>
	/// Appends a status effect an upgrade gave, highlighted as an upgrade.
	/// </summary>
	public static void SetStatusEffectsUpgradeText(CardState cardState, StringBuilder stringBuilder, StatusEffectStackData statusEffect, bool isTempModifier, bool useUpgradeHighlightTextTags)
	{
		if (IsHidden(statusEffect.statusId))
		{
			return;
		}
		AppendCardTraitOrAbility(stringBuilder, FormatTextAsUpgrade(GetStatusEffectText(statusEffect.statusId, statusEffect.count), isTempModifier, useUpgradeHighlightTextTags));
	}

	/// <summary>
	/// A status effect with its stacks, from the key "StatusEffect_&lt;id&gt;_CardText" with the
	/// count as {0} ("Armor {0}"); the name and the count without one.
	/// </summary>
	public static string GetStatusEffectText(string statusId, int count)
	{
		string key = "StatusEffect_" + statusId + "_CardText";
		if (key.HasTranslation())
		{
			return string.Format(key.Localize(), count);
		}
		return GetStatusEffectName(statusId) + " " + count;
	}

	/// <summary>
	/// The name of a status effect, from the key "StatusEffect_&lt;id&gt;"; its id without one.
	/// </summary>
	public static string GetStatusEffectName(string statusId)
	{
		string key = "StatusEffect_" + statusId;
		return key.HasTranslation() ? key.Localize() : statusId;
	}

	private static bool IsHidden(string statusId)
	{
		StatusEffectData data = AllGameManagers.Instance?.GetStatusEffectManager()?.GetStatusEffectDataById(statusId, true);
		return data != null && data.IsHidden();
	}
}
