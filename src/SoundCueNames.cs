/// <summary>
/// String names for sound cues and tags, grouped as card actions, combat and VFX events, UI
/// feedback, stingers, and tags. They are all const, so their values are copied into calling code
/// at compile time, and any change needs that code rebuilt.
/// </summary>
public static class SoundCueNames {
    /// <summary>
    /// Card cues use short names with no prefix; CardUnplayed maps to "Reserve", so the constant's
    /// name and its cue string differ.
    /// </summary>
    public const string CardCast = "Cast";
    public const string CardPlay = "Play";
    public const string CardUnplayed = "Reserve";
    public const string CardUnitAbility = "UnitAbility";

    /// <summary>
    /// Combat cues share the "Combat_" prefix. VFXTrigger and TrainIdleLoop don't, and
    /// CombatTrainDamage's string is "Combat_TrainTakeDamage".
    /// </summary>
    public const string VFXTrigger = "Triggered";
    public const string CharacterCombatDeath = "Combat_Death";
    public const string CharacterCombatDash = "Combat_Dash";
    public const string CharacterCombatAttack = "Combat_Attack";
	public const string CharacterCombatAttackPrep = "Combat_AttackPrep";
    public const string CharacterCombatResolve = "Combat_Resolve";
    public const string CharacterCombatSpawn = "Combat_Spawn";
    public const string CharacterCombatOnHit = "Combat_OnHit";
    public const string CharacterCombatDespawn = "Combat_Despawn";
    public const string CharacterBossCombatSpellPrep = "Combat_BossSpellPrep";
    public const string CharacterBossCombatSpellCast = "Combat_BossSpellCast";
    public const string CharacterBossCombatMovement = "Combat_BossMovement";
    public const string CharacterBossCombatTransition = "Combat_BossTransition";
    public const string CombatHeal = "Combat_Heal";
	public const string CombatAscend = "Combat_Ascend";
	public const string CombatBuff = "Combat_Buff";
	public const string CombatDebuff = "Combat_Debuff";
	public const string CombatTrainDamage = "Combat_TrainTakeDamage";
	public const string TrainIdleLoop = "TrainIdleLoop";

    /// <summary>
    /// UI cues carry the "UI_" prefix; PlayCard here is "UI_PlayCard", which is separate from
    /// CardPlay ("Play") above.
    /// </summary>
    public const string PlayCardDeal = "UI_PlayCardDeal";
    public const string PlayCardShuffle = "UI_PlayCardShuffle";
    public const string PlayCardSelect = "UI_PlayCardSelect";
    public const string PlayCard = "UI_PlayCard";

    public const string EndTurn = "UI_EndTurn";
    public const string PlayButtonSelectedHud = "UI_PlayButtonSelected_HUD";

    public const string PlayInvalidCard = "UI_PlayInvalidCard";
    /// <summary>
    /// Click weights run VeryLight, Light, Normal ("UI_Click", with no suffix), Heavy and
    /// VeryHeavy. The constants keep the PlayButtonSelected name even though the strings say Click.
    /// </summary>
    public const string PlayButtonSelectedVeryLight = "UI_ClickVeryLight"; // light checkbox click
    public const string PlayButtonSelectedLight = "UI_ClickLight"; // low-key navigation clicks. really any light checkbox click
    public const string PlayButtonSelectedNormal = "UI_Click"; // heavier navigation, click "more" buttons 
    public const string PlayButtonSelectedHeavy = "UI_ClickHeavy";
    public const string PlayButtonSelectedVeryHeavy = "UI_ClickVeryHeavy";
    /// <summary>
    /// Cancel weights follow the clicks but have no VeryHeavy level; the unsuffixed "UI_Cancel"
    /// sits between Light and Heavy.
    /// </summary>
    public const string ButtonCancelVeryLight = "UI_CancelVeryLight";
    public const string ButtonCancelLight = "UI_CancelLight"; // lowkey cancel buttons. like back in cheat menu. deck view x, settings back button, etc. Use heavy for more natural cancel buttons, like "Take me back" buttons
    public const string ButtonCancel = "UI_Cancel"; // use for low-priority cancel buttons
    public const string ButtonCancelHeavy = "UI_CancelHeavy";
    public const string StartGame = "UI_StartGame";

    /// <summary>
    /// Unlike the unsuffixed middle click and cancel cues, the highlight cues spell out "Normal" in
    /// the string.
    /// </summary>
    public const string ButtonHighlightVeryLight = "UI_HighlightVeryLight";
    public const string ButtonHighlightLight = "UI_HighlightLight"; // low-priority highlights. like left/right btns on TrialOverview
    public const string ButtonHighlightNormal = "UI_HighlightNormal"; // only use for moderate or high-priority highlights, like card rarity change
    public const string ButtonHighlightHeavy = "UI_HighlightHeavy";

    public const string Purchase = "UI_Purchase";
    public const string Prepurchase = "UI_Prepurchase";
    public const string SliderClickHandle = "UI_ClickSliderHandle";

    /// <summary>
    /// Both strings add a screen-specific suffix after "UI_Click_", so they are separate cues from
    /// the generic clicks.
    /// </summary>
    public const string MainMenuSettingsOpen = "UI_Click_MainMenuOpen";
    public const string ChallengePyreHeartSelect = "UI_Click_PyreHeartSelect";

    public const string RoomScroll = "UI_RoomScroll";

    public const string BattleIntro = "UI_BattleIntroStart";
    /// <summary>
    /// The stingers have no "UI_" prefix; BattleIntro keeps the prefix and ends in "Start".
    /// </summary>
    public const string BattleWinStinger = "BattleWinStinger";
    public const string BattleLoseStinger = "BattleLoseStinger";

    public const string CreditsStart = "Credits_Start";
    public const string FtueDialogOpen = "FTUE_DialogOpen";

    /// <summary>
    /// Tag values are lowercase, unlike the cue names, except TagOutpostLoop, which uses
    /// "OutpostLoop".
    /// </summary>
    public const string TagCardSelect = "cardselect";
    public const string TagBattleEndStingers = "battle_end";

    public const string TagOutpostLoop = "OutpostLoop";
}
