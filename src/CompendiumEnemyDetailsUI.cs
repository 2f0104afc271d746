/*
 * Fills a fixed enemy-details panel on the compendium screen for one logbook entry. Set replaces
 * any previously spawned character with a new one placed at the entry's offset and scale, then
 * fills the labels from the character data only when the entry is discovered. Otherwise it resets
 * every label to the localized undiscovered text. The details text joins tooltip titles and bodies
 * from the character's own effects and from any covenant triggers aimed at that character. Clear
 * drops the entry, destroys the spawned character and shows the placeholder sprite in place of the
 * render texture.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LansaLix;
using TMPro;

/// <summary>
/// Non-runtime instantiated UI widget, which shows selected character details on enemy compendium screen.
/// </summary>
public sealed class CompendiumEnemyDetailsUI : MonoBehaviour
{
	/// <summary>
	/// Handed to the compendium screen each time a character is instantiated.
	/// </summary>
	[SerializeField, AssertNotNull] List<RimLight> characterRimLights = new List<RimLight>();
	[SerializeField, AssertNotNull] private TextMeshProUGUI nameLabel = default;
	[SerializeField, AssertNotNull] private TextMeshProUGUI sinDetailsLabel = default;
	[SerializeField, AssertNotNull] private TextMeshProUGUI detailsLabel = default;
	[SerializeField, AssertNotNull] private TextMeshProUGUI loreLabel = default;
	[SerializeField, AssertNotNull] private TextMeshProUGUI attackDamageLabel = default;
	[SerializeField, AssertNotNull] private TextMeshProUGUI healAmountLabel = default;
	[SerializeField, AssertNotNull] private TextMeshProUGUI healthLabel = default;
	[SerializeField, AssertNotNull] private TextMeshProUGUI armorLabel = default;
	[SerializeField, AssertNotNull] private GameObject artistAttributionRoot = default;
	[SerializeField, AssertNotNull] private TextMeshProUGUI artistAttribution = default;
	[SerializeField, AssertNotNull] private GameObject sinContainer = default;
	[SerializeField, AssertNotNull] private Image sinIcon = default;
	[SerializeField, AssertNotNull] private GameObject placeholderCharacterSprite = default;
	[SerializeField, AssertNotNull] private GameObject missingCharacterPrefab = default;
	[SerializeField, AssertNotNull] private GameObject characterRenderTexture = default;
	[SerializeField, AssertNotNull] private GameObject characterContainer = default;
	[SerializeField, AssertNotNull] private GameObject attackContainer = default;
	[SerializeField, AssertNotNull] private GameObject healContainer = default;
	[SerializeField, AssertNotNull] private GameObject armorContainer = default;
	[SerializeField, AssertNotNull] private GameObject statsContainer = default;

	[SerializeField, LocalizedTextKey(false)]
	private string undiscoveredKey = string.Empty;

	[SerializeField, LocalizedTextKey(false)]
	private string noSpecialAbilitiesKey = string.Empty;

	public EnemyLogbookSortData SortData { get; private set; } = default;
	public EnemyLogbookSortData.LogbookEnemyEntry CharacterEntry { get; private set; } = default;

	public bool IsDiscovered { get; private set; } = default;

	/// <summary>
	/// The one character this panel owns; Clear and Set destroy it before dropping or replacing the
	/// reference, so at most one spawned character lives under the container.
	/// </summary>
	private CharacterState existingCharacterInstanceState = default;

	public GameObject CharacterContainer => characterContainer;

	public void Clear()
	{
		SortData = null;
		CharacterEntry = null;

		if (existingCharacterInstanceState != null)
		{
			Destroy(existingCharacterInstanceState.gameObject);
			existingCharacterInstanceState = null;
		}

		// Passing true shows the placeholder sprite, since no character is left to render.
		ClearAdditionalUI(true);
	}

	/// <summary>
	/// Resets the text and sections to their undiscovered look; the flag chooses between
	/// placeholder sprite and render texture, so exactly one of the two is active.
	/// </summary>
	private void ClearAdditionalUI(bool isPlaceholderCharacterActive)
	{
		TextMeshProHelper.SetTextSafe(nameLabel, undiscoveredKey.Localize());
		TextMeshProHelper.SetTextSafe(sinDetailsLabel, string.Empty);
		sinContainer.SetActive(false);
		TextMeshProHelper.SetTextSafe(detailsLabel, undiscoveredKey.Localize());
		TextMeshProHelper.SetTextSafe(loreLabel, undiscoveredKey.Localize());
		TextMeshProHelper.SetTextSafe(attackDamageLabel, string.Empty);
		TextMeshProHelper.SetTextSafe(healthLabel, string.Empty);
		TextMeshProHelper.SetTextSafe(armorLabel, string.Empty);
		artistAttributionRoot.SetActive(false);
		TextMeshProHelper.SetTextSafe(artistAttribution, string.Empty);
		placeholderCharacterSprite.SetActive(isPlaceholderCharacterActive);
		characterRenderTexture.SetActive(!isPlaceholderCharacterActive);
		armorContainer.SetActive(false);
		statsContainer.SetActive(false);
	}

	public void Set(EnemyLogbookSortData sortData, EnemyLogbookSortData.LogbookEnemyEntry entry, bool isDiscovered,
			CompendiumScreen compendiumScreen, AllGameManagers allGameManagers, CharacterData data = null, int modifyHealth = 0, int modifyAttack = 0, CovenantData covenantData = null)
	{
		// A null entry falls back to the fully cleared state, placeholder included, and nothing is
		// spawned.
		if (entry == null)
		{
			Clear();
			return;
		}

		SortData = sortData;
		CharacterEntry = entry;

		if (existingCharacterInstanceState != null)
		{
			Destroy(existingCharacterInstanceState.gameObject);
			existingCharacterInstanceState = null;
		}

		// Trick to make sure character bar doesn't bounce when loading enemies in the compendium
		var position = entry.Offset;
		GameObjectUtil.SetLocalPosition(characterContainer.transform, position.x, position.y, float.NaN);
		float scale = entry.Scale;
		GameObjectUtil.SetScale(characterContainer.transform, scale, scale, scale);

		// An explicit data argument takes precedence over the entry's own character data.
		var characterData = data == null ? entry.CharacterData : data;
		// Undiscovered entries still spawn a character, with the negated discovery flag passed
		// along, and keep the render texture visible through ClearAdditionalUI(false).
		existingCharacterInstanceState = compendiumScreen.InstantiateCharacter(characterData, characterContainer.transform, !isDiscovered,
			missingCharacterPrefab, characterRimLights);
		// Puts the spawned hierarchy on the container's layer so it appears on the same render
		// target as the container.
		GameObjectUtil.SetLayerRecursively(existingCharacterInstanceState.gameObject, characterContainer);

		if (isDiscovered)
		{
			SetAdditionalUI(existingCharacterInstanceState, allGameManagers, characterData, modifyHealth, modifyAttack, covenantData);
		}
		else
		{
			ClearAdditionalUI(false);
		}
	}

	private void SetAdditionalUI(CharacterState characterInstanceState, AllGameManagers allGameManagers, CharacterData characterData,
		int modifyHealth, int modifyAttack, CovenantData covenantData = null)
	{
		var statusEffectManager = allGameManagers.GetStatusEffectManager();
		var saveManager = allGameManagers.GetSaveManager();

		// dotween likes to keep a copy of the enumerator...
		var enumerator = characterInstanceState.SetupForLogbook();
		var languageManager = allGameManagers.GetLanguageManager();
		// Runs every step of the setup enumerator at once, so the instance is fully set up before
		// its status stacks, such as armor, are read below.
		while (enumerator.MoveNext()) { }

		// Get the CovenantData Triggers that matches the currently inspected character.
		List<CharacterTriggerData> triggerDatasCurr = new List<CharacterTriggerData>();
		if (covenantData != null)
		{
			foreach (RelicEffectData relicEffectData in covenantData.GetEffects())
			{
				if (relicEffectData.GetEffectClassOrStateName() == "RelicEffectAddTrigger")
				{
					// The break only leaves this inner loop; the outer loop keeps scanning, so if
					// several add-trigger effects list this character, the last one's triggers are
					// used.
					foreach (CharacterData entry in relicEffectData.GetParamCharacters())
					{
						if (characterData == entry)
						{
							triggerDatasCurr = relicEffectData.GetTriggers();
							break;
						}
					}
				}
			}
		}

		var isHealer = characterData.IsHealer();

		var nameText = characterData.GetName();
		var sinDetailsText = GetCharacterSinDetails(characterInstanceState);
		// An empty trigger list is passed as null, which makes GetCharacterDetails return after
		// the passive tooltips.
		var detailsText = GetCharacterDetails(characterInstanceState, statusEffectManager, saveManager, languageManager, triggerDatasCurr.IsNullOrEmpty() ? null : triggerDatasCurr, covenantData);
		var loreText = characterData.GetCharacterLoreTooltipKeys().FirstOrDefault() ?? string.Empty;
		var attackDamage = 0;
		var healAmount = 0;

		if (isHealer)
		{
			// Healers show only a heal amount; attack stays 0 and modifyAttack is ignored, while
			// modifyHealth applies to every character.
			healAmount = characterData.GetHealerEffect().GetParamInt();
		}
		else
		{
			attackDamage = characterData.GetAttackDamage() + modifyAttack;
		}

		var health = characterData.GetHealth() + modifyHealth;
		// Armor comes from the spawned instance's stacks, not from the data, so it reflects
		// whatever the logbook setup applied.
		var armor = characterInstanceState.GetStatusEffectStacks("armor");

		TextMeshProHelper.SetTextSafe(nameLabel, nameText);

		// The sin icon appears only for outer-train bosses with non-blank sin text, but the sin
		// label below is filled either way.
		if (!string.IsNullOrWhiteSpace(sinDetailsText) && characterData.IsOuterTrainBoss())
		{
			sinContainer.SetActive(true);
			sinIcon.sprite = characterData.GetEnemyRelicData().GetIconSmall();
		}
		else
		{
			sinContainer.SetActive(false);
		}
		
		TextMeshProHelper.SetTextSafe(sinDetailsLabel, sinDetailsText);
		
		// Blank or whitespace details fall back to the localized no-special-abilities text.
		TextMeshProHelper.SetTextSafe(detailsLabel, !string.IsNullOrWhiteSpace(detailsText) ? detailsText : noSpecialAbilitiesKey.Localize());
		TextMeshProHelper.SetTextSafe(loreLabel, loreText.Localize());
		TextMeshProHelper.SetTextSafe(attackDamageLabel, attackDamage.ToString());
		TextMeshProHelper.SetTextSafe(healAmountLabel, healAmount.ToString());
		TextMeshProHelper.SetTextSafe(healthLabel, health.ToString());
		// Zero armor leaves the label empty, matching the armor container hidden further down.
		TextMeshProHelper.SetTextSafe(armorLabel, armor > 0 ? armor.ToString() : string.Empty);

		// Only an exact empty string hides the attribution root; any other value shows it.
		if (characterData.GetArtistAttribution() == string.Empty)
		{
			artistAttributionRoot.SetActive(false);
		}
		else
		{
			artistAttributionRoot.SetActive(true);
		}
		TextMeshProHelper.SetTextSafe(artistAttribution, characterData.GetArtistAttribution());

		// show character rendering
		placeholderCharacterSprite.SetActive(false);
		characterRenderTexture.SetActive(true);

		// only show proper stats
		if (isHealer)
		{
			healContainer.SetActive(true);
			attackContainer.SetActive(false);
		}
		else
		{
			attackContainer.SetActive(true);
			healContainer.SetActive(false);
		}
		armorContainer.SetActive(armor > 0);
		statsContainer.SetActive(true);
	}

	private static string GetCharacterDetails(CharacterState characterState, StatusEffectManager statusEffectManager, SaveManager saveManager, LanguageManager languageManager, List<CharacterTriggerData> triggerDatas = null, CovenantData covenantData = null)
	{
		// Uses a pooled builder; the handle is disposed when the method returns, after the result
		// string has been built.
		using var _ = GenericPools.GetStringBuilder(out var sb);

		// Orders the supported languages by display order so the current language's position can
		// be compared with the end of that list.
		var availableLanguages = languageManager.SupportedLanguages.OrderBy(lang => lang.languageCode.GetDisplayOrder()).Select(lang => new TextInLanguage(lang)).ToList();
		var currentLanguageIndex = availableLanguages.FindIndex(lang => lang.language == LocalizationUtil.CurrentLanguage);

		// Get tooltips for Ego effects and passives
		var tooltips = CharacterTooltipHelper.GetAdditionalTooltipContents(characterState, true, statusEffectManager, saveManager, covenantData);
		foreach (var (tooltipContent, _) in tooltips)
		{
			var title = tooltipContent.title;
			if (!string.IsNullOrEmpty(title))
			{
				sb.AppendLine(title);

				// With 10 languages, only indices 6 to 9, the last four in display order, add a
				// blank line after titles. If the current language is missing, the index is -1 and
				// this holds only when 3 or fewer languages are supported.
				if (currentLanguageIndex >= availableLanguages.Count - 4)
				{
					sb.AppendLine();
				}
			}

			var body = tooltipContent.body;
			if (!string.IsNullOrEmpty(body))
			{
				sb.AppendLine(body);
			}

			// Each tooltip ends with a blank line, so entries stay separated even when the title
			// or body is empty.
			sb.AppendLine();
		}

		if (triggerDatas == null || triggerDatas.Count == 0)
		{
			return sb.ToString();
		}
		else
        {
			var i = 0;
			foreach (var triggerData in triggerDatas)
			{
				var list = new List<TooltipContent>();

				// The running index i and the fixed preview key are passed for each trigger; the
				// generator appends its contents to the fresh list.
				TooltipGenerator.GetCharacterTriggerTooltip(statusEffectManager, triggerData, i, "compendiumpreview", list);

				foreach (var tooltipContent in list)
				{
					var title = tooltipContent.title;
					var body = tooltipContent.body;
					// Skips a trigger tooltip whose title and body both already appear in the text
					// gathered so far, so effects also listed among the passives are not repeated.
					// Entries with an empty title or body are never skipped.
					if ((!string.IsNullOrEmpty(title)) && (!string.IsNullOrEmpty(body))
						&& (sb.ToString().Contains(title) && sb.ToString().Contains(body)))
						continue;
					
					if (!string.IsNullOrEmpty(title))
					{
						sb.AppendLine(title);

						if (currentLanguageIndex >= availableLanguages.Count - 4)
						{
							sb.AppendLine();
						}
					}

					if (!string.IsNullOrEmpty(body))
					{
						sb.AppendLine(body);
					}

					sb.AppendLine();
				}
				i += 1;
			}
		}

		return sb.ToString();
	}

	private static string GetCharacterSinDetails(CharacterState characterState)
	{
		using var _ = GenericPools.GetStringBuilder(out var sb);

		// Reads the enemy relic from the instance's source data, which can differ from the data
		// shown elsewhere in the panel.
		var enemyRelicData = characterState.GetSourceCharacterData().GetEnemyRelicData();

		if (enemyRelicData != null)
		{
			// Name then description, each on its own line; a character without an enemy relic
			// yields an empty string, which keeps the sin icon hidden.
			sb.AppendLine(enemyRelicData.GetName());
			sb.AppendLine(enemyRelicData.GetDescription());

			return sb.ToString();
		}

		return string.Empty;
	}
}
