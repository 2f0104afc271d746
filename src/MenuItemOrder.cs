/// <summary>
/// Sort numbers for editor menu items, split into two enums. In each, an entry named Divider sets a
/// new base in steps of 100, and the entries after it count up by one from that base.
/// </summary>
public static class MenuItemOrder
{
	public enum CreateHades
	{
		/// <summary>
		/// Entries count up from 2000, so CardData is 2001 and CharacterSubstitution is 2012; a
		/// group must stay under 100 entries or it runs into the next Divider's value.
		/// </summary>
		Divider1 = 2000,
		CardData,
		CardPool,
		CardPull,
		CardUpgrade,
		CardUpgradePool,
		CardUpgradeTree,
		CardDesigner,
		CardSetBuilder,
		TooltipDesigner,
		CardSound,
		RandomChampionPool,
		CharacterSubstitution,
		Divider2 = 2100,
		ClassData,
		CharacterData,
		ChampionData,
		RewardNodeData,
		MerchantData,
		MerchantCharacterData,
		StoryEventData,
		StoryEventPoolData,
		StoryCharacterData,
		RandomMapDataContainer,
		CharacterChatter,
		CharacterSound,
		SubtypeManager,
		DialogueData,
		/// <summary>
		/// Relic-related entries start here: RelicData is 2201 and SpChallengeData is 2217.
		/// </summary>
		Divider3 = 2200,
		RelicData,
		CollectableRelicData,
		SinsData,
		CovenantData,
		MutatorData,
		PyreArtifactData,
		EnhancerData,
		EndlessMutatorData,
		TfbUnlockRelicData,
		RelicDataList,
		RelicPool,
		EnhancerPool,
		EndlessMutatorPool,
		RewardPool,
		TrialData,
		TrialDataList,
		SpChallengeData,
		Divider4 = 2300,
		Scenario,
		RunData,
		MapNodeBucketList,
		MapDisplayData,
		TrainData,

		/// <summary>
		/// The blank line above doesn't change the count, so RoomData is 2306, right after
		/// TrainData at 2305.
		/// </summary>
		RoomData,
		RoomAbilitiesStaticData,
		RoomStateModifiersData,
		BossVariantSpawnData,
		Divider5 = 2400,
		HandUITransformData,
		StatusEffectsData,
		StatusEffectsDisplayData,
		ScoringData,
		ProgressionData,
		ChallengeCovenantDisplayData,
		RunStatDisplayData,
		ColorDisplayData,
		BackgroundData,
		EndlessScalingData,
		Divider6 = 2500,
		/// <summary>
		/// The last group counts from 2501 to BundleStartsLoaded at 2522.
		/// </summary>
		AllGameData,
		BalanceData,
		MutatorBalanceData,
		CrossScenePrefabList,
		ReplacementStringsData,
		FallbackData,
		AssetLoadingData,
		SubtitlesData,
		MultiplayerEmotes,
		CharacterShaderVariantData,
		UnitAbilityCommonData,
		AllTextLimits,
		DialogueCollectionData,
		Elixir,
		EnemyLogbookSortData,
		DemoStripData,
		BossRoomVfxData,
		TrainRoomCosmeticsSortData,
        FmvPathsData,
		AssetBundleGroupVerificationData,
        BundlesAlwaysLoaded,
        BundleStartsLoaded,
	}

	/// <summary>
	/// This enum shares its name with the namespace but is a separate nested type with its own set
	/// of values.
	/// </summary>
	public enum LansaLix
	{
		AfterSubMenus = 1000,//sorting for editor menu top, before LansaLix/, but after subgroups

		/// <summary>
		/// The explicit 1001 keeps this entry right after AfterSubMenus and below every value from
		/// 2000 up.
		/// </summary>
		FixDuplicateIds = 1001,

		Divider1 = 2000,
		/// <summary>
		/// Counts up from 2000, so LoadAndLaunchStartScene is 2001 and LogSettingsWindow is 2007.
		/// </summary>
		LoadAndLaunchStartScene,
		LoadAndLaunchStartSceneContinuingCurrentSave,
		OpenGameDataFinderWindow,
		OpenSaveGameManagerWindow,
		GameStateViewerWindow,
		CardSearch,
		LogSettingsWindow,

		Divider2 = 2100,
		InkLocalizationWindow,
		OpenInkLocalizationAsset,
		LocalizationExportWindow,

		Divider3 = 2200,
		EtlValidateData,
		EtlCardImages,
		EtlDataUpload,

		Divider4 = 2300,
		BakePrefabLightmaps,

		Divider5 = 2400,
		CopySceneLighting,

		Divider6 = 2500,
		ToggleRimLighting,

		/// <summary>
		/// Divider7 at 2600 and Divider8 at 2700 are the highest values; no entries follow them.
		/// </summary>
		Divider7 = 2600,

		Divider8 = 2700
	}
}
