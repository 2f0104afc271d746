/*
 * Keeps per-run player state: energy capped by balance data, tower HP and gold passed on to the
 * save manager, and a moon phase advanced by toggling between New and Full. NewProviderAvailable
 * and ProviderRemoved keep the manager references in step with DepInjector, and the energy, HP and
 * gold operations do nothing while the save manager is missing. SetMoonPhase stores the phase, as
 * preview or real. While tracking is active and its managers are present, it re-applies the
 * matching status effect to hero and monster characters, then awaits card, relic, monster and hero
 * reactions in a fixed order. Lifecycle callbacks reset the phase at game and combat boundaries
 * and advance it after each monster turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LansaLix;
using System.Linq;

public static class MoonPhaseExtensions
{
	/// <summary>
	/// Builds the key from the enum name and localizes it, e.g. MoonPhase.Full gives
	/// HudTooltip_MoonPhase_Full; a combined flags value formats as its names joined by a comma and
	/// space.
	/// </summary>
	public static string LocalizedName(this PlayerManager.MoonPhase phase)
	{
		return ($"HudTooltip_MoonPhase_{phase}").Localize();
	}
}

public sealed partial class PlayerManager : MonoBehaviour, IProvider, IClient
{
	/// <summary>
	/// Each value is a separate bit so masks can be combined and tested with AND, e.g. New|Full is
	/// 3; None is bit 4 rather than zero, so it matches only masks that include it.
	/// </summary>
	[Flags]
	public enum MoonPhase
	{
	    New = 1,
	    Full = 2,
	    None = 4
	}

	/// <summary>
	/// Chooses how CurrentMoonPhaseMatches uses a room's moon phase mask: Additive ORs it in,
	/// Exclusive replaces the phase when the mask is non-zero, Ignore leaves the phase unchanged.
	/// </summary>
	public enum MoonPhaseModifierMode
	{
		Additive,
		Exclusive,
		Ignore
	}

	/// <summary>
	/// Dispatched with the new total, and only when the value actually changed.
	/// </summary>
	public Signal<int> energyChangedSignal = new Signal<int>();
	public Signal<MoonPhase> moonPhaseChangedSignal = new Signal<MoonPhase>();

	int energy;
	MoonPhase currentMoonPhase = MoonPhase.New;
	/// <summary>
	/// Used instead of currentMoonPhase while the save manager is in preview mode, so previewed
	/// changes leave the real phase untouched.
	/// </summary>
	MoonPhase currentMoonPhasePreview = MoonPhase.New;
	/// <summary>
	/// Switched on at game start if the deck has a moon phase effect, or later by OnCardAdded; it
	/// gates SetMoonPhase's side effects and OnCharacterSpawned.
	/// </summary>
	bool isMoonPhaseTrackingActive;
	/// <summary>
	/// Only New and Full have a status effect. For None or a combined value,
	/// ApplyMoonPhaseToCharacter removes both effects and adds nothing.
	/// </summary>
	Dictionary<MoonPhase, string> mapMoonPhaseToID = new Dictionary<MoonPhase, string>
	{
		{MoonPhase.New,  StatusEffectData.IDNewMoon},
		{MoonPhase.Full, StatusEffectData.IDFullMoon},
	};

	SaveManager saveManager;
	CardManager cardManager;
	MonsterManager monsterManager;
	HeroManager heroManager;
	RelicManager relicManager;
	ScreenManager screenManager;

	/// <summary>
	/// Scratch list reused by SetMoonPhase, which fills and clears it within one call.
	/// </summary>
	List<CharacterState> currentCharacters = new List<CharacterState>(24);

	/// <summary>
	/// Static, so a dispatch reaches every instance that has subscribed in Start.
	/// </summary>
	public static Signal<int> healPlayerSignal = new Signal<int>();

	void Start()
	{
		DepInjector.AddProvider( this );
		// Paired with the RemoveListener in OnDestroy; otherwise the static signal would keep
		// calling a destroyed instance.
		healPlayerSignal.AddListener(AdjustTowerHP);
	}

	void OnDestroy()
	{
		DepInjector.Remove<PlayerManager>( this );
		healPlayerSignal.RemoveListener(AdjustTowerHP);
	}

	#region IProvider

	public void NewProviderAvailable(IProvider newProvider)
	{
		// The hoard cap reset runs only when MapProvider returns true for the save manager.
		if ( DepInjector.MapProvider( newProvider, ref saveManager ) )
		{
			saveManager?.ResetDragonsHoardCap();
		}

		DepInjector.MapProvider( newProvider, ref cardManager );
		DepInjector.MapProvider( newProvider, ref monsterManager );
		DepInjector.MapProvider( newProvider, ref heroManager );
		DepInjector.MapProvider( newProvider, ref relicManager );
		DepInjector.MapProvider( newProvider, ref screenManager );
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider( removeProvider, ref saveManager, null );
		DepInjector.UnmapProvider( removeProvider, ref cardManager, null );
		DepInjector.UnmapProvider( removeProvider, ref monsterManager, null );
		DepInjector.UnmapProvider( removeProvider, ref heroManager, null );
		DepInjector.UnmapProvider( removeProvider, ref relicManager, null );
		DepInjector.UnmapProvider( removeProvider, ref screenManager, null );
	}

	#endregion

	#region Energy

	/// <summary>
	/// Clamps only at the top, e.g. energy 2 plus 3 with a max of 4 gives 4 and signals 4; at the
	/// max, adding changes nothing and sends no signal. suppressSignal lets a caller change energy
	/// silently.
	/// </summary>
	public void AddEnergy(int addEnergy, bool suppressSignal = false)
	{
		if ( saveManager == null ) { return; }

		int prevEnergy = energy;

		energy += addEnergy;

		energy = Mathf.Min(saveManager.GetBalanceData().GetMaxEnergy(), energy);

		if ( energy != prevEnergy )
		{
			if ( suppressSignal == false )
			{
				energyChangedSignal.Dispatch( energy );
			}
		}
	}

	/// <summary>
	/// Clamps at zero, e.g. 1 minus 3 gives 0; unlike AddEnergy it always signals on a change.
	/// </summary>
	public void RemoveEnergy(int removeEnergy)
	{
		if ( saveManager == null ) { return; }

		int prevEnergy = energy;

		energy -= removeEnergy;

		energy = Mathf.Max(0,energy);

		if ( energy != prevEnergy )
		{
			energyChangedSignal.Dispatch( energy );
		}
	}

	public void CheatSetEnergy(int value)
	{
	}

	public int GetEnergy()
	{
		return energy;
	}

	#endregion

	#region Tower HP

	public int GetTowerHP()
	{
		// Reports 0 when no save manager is mapped.
		return saveManager != null ? saveManager.GetTowerHP() : 0;
	}

	/// <summary>
	/// Listener for healPlayerSignal; it never triggers relic damage effects.
	/// </summary>
	void AdjustTowerHP(int addHP)
	{
		AdjustTowerHP(addHP, false);
	}

	/// <summary>
	/// Does nothing in preview mode, and positive amounts are dropped while relic rules disable
	/// healing. It does not clamp to max HP itself; HealTowerHP does. Relic effects receive the
	/// damage as a positive number, e.g. addHP -5 passes 5.
	/// </summary>
	public void AdjustTowerHP(int addHP, bool triggerDamageTakenRelicEffects = false)
	{
		if ( saveManager == null ) { return; }

		if( saveManager.PreviewMode )
		{
			return;
		}

		if ( addHP > 0 && saveManager.GetRelicModifiedRules().GetTowerHealingDisabled() )
		{
			return;
		}

		if( addHP != 0 )
		{
			LansaLix.Logging.Log.Info( LansaLix.Logging.LogGroups.Gameplay, $"Adjusting health by {addHP}" );

			saveManager.AdjustTowerHP( addHP );
		}

		if( triggerDamageTakenRelicEffects )
		{
			if ( addHP < 0 )
			{
				relicManager?.ApplyTowerDamageTakenRelicEffects( -addHP );
			}
		}
	}

	/// <summary>
	/// Heals only the missing HP, e.g. 40 of 50 HP healed by 15 adds 10; at full HP, or with a zero
	/// or negative amount, nothing changes.
	/// </summary>
	public void HealTowerHP(int healAmount)
	{
		if ( saveManager == null ) { return; }
		if ( healAmount > 0 && saveManager.GetRelicModifiedRules().GetTowerHealingDisabled() ) { return; }

		if ( healAmount > 0 )
		{
			int currHP = saveManager.GetTowerHP();
			int maxHP = saveManager.GetMaxTowerHP();

			healAmount = Mathf.Min(healAmount, maxHP - currHP);

			if ( healAmount > 0 )
			{
				saveManager.AdjustTowerHP( healAmount );

				LansaLix.Logging.Log.Info( LansaLix.Logging.LogGroups.Gameplay, $"Healing train by {healAmount}" );
			}
		}
	}

	#endregion

	#region Coins

	/// <summary>
	/// An iterator, so nothing runs, not even the gold change, until a caller runs it as a
	/// coroutine or enumerates it; relic reactions are awaited after the gold is adjusted.
	/// </summary>
	public IEnumerator AdjustGold(int count, bool isReward = false)
	{
		if ( saveManager == null ) { yield break; }

		saveManager.AdjustGold( count, isReward );

		if ( relicManager == null ) { yield break; }

		yield return relicManager.ApplyAdjustedGoldRelicEffects();
	}

	#endregion

	#region Dragon Card Effect

	public bool GetHasDragonsHoardCardEffect()
	{
		return saveManager != null && saveManager.GetDeckHasDragonsHoardCardEffect();
	}

	#endregion

	#region MoonPhase

	/// <summary>
	/// Outside preview the setter also syncs the preview copy, so the next preview starts from the
	/// real phase.
	/// </summary>
	public MoonPhase CurrentMoonPhase
	{
		get
		{
			return (saveManager != null && saveManager.PreviewMode) ? currentMoonPhasePreview : currentMoonPhase;
		}
		set
		{
			if (saveManager != null && saveManager.PreviewMode)
			{
				currentMoonPhasePreview = value;
				return;
			}
			currentMoonPhase = value;
			currentMoonPhasePreview = value;
		}
	}

	/// <summary>
	/// Checks to see whether the current moon phase (current plus ephemeral modifiers) match that of the passed-in combination.
	/// Note that this only works if the moon phase is in the range [1,7] or [ 1, mask ] (for combined masks)
	///
	/// You might need to apply other room state modifiers for this to behave as you expect
	/// </summary>
	public bool CurrentMoonPhaseMatches(MoonPhase mask, MoonPhaseModifierMode modifierMode, int roomIndex, ICoreGameManagers coreGameManagers)
	{
		// Reads the same phase the CurrentMoonPhase getter returns; coreGameManagers must not be
		// null. Example: phase New (1) with Additive and room mask 2 gives 3, which matches both
		// New and Full; with Exclusive it gives 2, which matches only Full.
		int moonPhaseValue = (int)((saveManager != null && saveManager.PreviewMode) ? currentMoonPhasePreview : currentMoonPhase);

		// Room modifiers
		RoomState room = coreGameManagers.GetRoomManager().GetRoom(roomIndex);
		if( room != null )
		{
			switch( modifierMode )
			{
				case MoonPhaseModifierMode.Additive:
					room.GetRoomStateModifiedMoonPhase(out int addMask);
					moonPhaseValue |= addMask;
					break;
				case MoonPhaseModifierMode.Exclusive:
					room.GetRoomStateModifiedMoonPhase( out int excludeMask );
					// A zero mask means the room sets no phase, so the character's own phase is
					// kept.
					if( excludeMask != 0)
					{
						moonPhaseValue = excludeMask;
					}
					break;
				// Default ignore state
			}
		}

		// A zero mask never matches.
		return ( moonPhaseValue & (int)mask ) != 0;
	}

	/// <summary>
	/// The phase is assigned before any manager check, so state changes even when tracking is off.
	/// The changed signal is sent only outside preview, and the monster and hero shift runs only
	/// when shouldTriggerShift is set.
	/// </summary>
	public IEnumerator SetMoonPhase(MoonPhase phase, bool shouldTriggerShift = true )
	{
		CurrentMoonPhase = phase;

		if ( cardManager == null ) { yield break; }
		if ( monsterManager == null ) { yield break; }
		if ( heroManager == null ) { yield break; }
		if ( relicManager == null ) { yield break; }

		if ( isMoonPhaseTrackingActive == false ) { yield break; }

		if( saveManager != null && saveManager.PreviewMode == false )
		{
			moonPhaseChangedSignal.Dispatch( CurrentMoonPhase );
		}


		// Both managers append to the shared scratch list, which is cleared afterwards so the next
		// call starts empty.
		heroManager.AddCharactersToList( currentCharacters );
		monsterManager.AddCharactersToList( currentCharacters );

		foreach( CharacterState character in currentCharacters )
		{
			ApplyMoonPhaseToCharacter( character, CurrentMoonPhase );
		}

		currentCharacters.Clear();

		yield return cardManager.UpdateMoonPhasePlayerResource();

		yield return relicManager.ApplyMoonPhaseChangedRelicEffects();

		if ( shouldTriggerShift )
		{
			yield return monsterManager.OnMoonPhaseChanged( phase );
			yield return heroManager.OnMoonPhaseChanged( phase );
		}

		yield return monsterManager.UpdateMoonPhasePlayerResource();
	}

	void ApplyMoonPhaseToCharacter(CharacterState character, MoonPhase phase)
	{
		// Every moon effect is removed first, so a New to Full switch leaves only the Full effect.
		foreach( KeyValuePair<MoonPhase, string> kvp in mapMoonPhaseToID )
		{
			character.RemoveStatusEffect( kvp.Value );
		}

		string statusEffectID;
		if ( mapMoonPhaseToID.TryGetValue( phase, out statusEffectID ) )
		{
			character.AddStatusEffect( statusEffectID );
		}
	}

	/// <summary>
	/// Passes false so monsters and heroes get no OnMoonPhaseChanged shift for a reset.
	/// </summary>
	public void ResetMoonPhase()
	{
		// The coroutine is started here, so SetMoonPhase runs and the phase is assigned.
		StartCoroutine( SetMoonPhase( MoonPhase.New, false ) );
	}

	public void ResetPreviewMoonPhase() {
		// Discards any previewed phase change.
		currentMoonPhasePreview = currentMoonPhase;
	}

	public IEnumerator AdvanceMoonPhase(int amount = 1)
	{
		for( int i = 0; i < amount; i++ )
		{
			// Any phase other than Full, including None or combined values, goes to Full. For
			// example, an amount of 2 from New gives Full and then New, each step running a full
			// SetMoonPhase with a shift; zero or a negative amount does nothing.
			MoonPhase nextPhase = (CurrentMoonPhase == MoonPhase.Full) ? MoonPhase.New : MoonPhase.Full;
			yield return SetMoonPhase( nextPhase );
		}
	}

	/// <summary>
	/// Write-only. Entering preview copies the real phase into the preview copy; setting false does
	/// nothing here.
	/// </summary>
	public bool PreviewMode
	{
		set
		{
			if ( value )
			{
				ResetPreviewMoonPhase();
			}
		}
	}

	public bool GetHasMoonPhaseCardEffect()
	{
		// Stays true once tracking has started, even if the deck later loses the effect.
		if ( isMoonPhaseTrackingActive )
		{
			return true;
		}

		return saveManager != null && saveManager.GetDeckHasMoonPhaseCardEffect();
	}

	#endregion

	#region IClient

	public void OnStartGame(SaveManager saveManager)
	{
		saveManager.ResetDragonsHoard();
		saveManager.ResetPermanentlyDisabledAbilities();
		// Set before ResetMoonPhase, because Unity runs a started coroutine up to its first yield
		// at once, and the reset's SetMoonPhase reads this flag there.
		isMoonPhaseTrackingActive = saveManager.GetDeckHasMoonPhaseCardEffect();

		ResetMoonPhase();
	}

	public IEnumerator OnCombatStart()
	{
		yield return SetMoonPhase( MoonPhase.New, false );
	}

	/// <summary>
	/// Advances one phase per monster turn.
	/// </summary>
	public IEnumerator OnEndOfMonsterTurn()
	{
		yield return AdvanceMoonPhase();
	}

	public IEnumerator OnCombatEnd()
	{
		yield return SetMoonPhase( MoonPhase.New, false );
	}

	public IEnumerator OnCharacterSpawned(CharacterState character)
	{
		if ( isMoonPhaseTrackingActive == false ) { yield break; }

		// Gives a newly spawned character the current phase's status effect.
		ApplyMoonPhaseToCharacter( character, CurrentMoonPhase );
	}

	public void OnCardAdded(CardState addedCard)
	{
		// Tracking is only ever switched on here, so the Luna Coven HUD activates for the first
		// moon phase card only; the Dragon's Hoard HUD activates for every such card added.
		if ( isMoonPhaseTrackingActive == false )
		{
			if ( addedCard.HasMoonPhaseCardEffect() )
			{
				isMoonPhaseTrackingActive = true;

				if ( screenManager != null )
				{
					var baseScreen = screenManager.GetScreen(ScreenName.Hud);
					if ( baseScreen is Hud hudScreen )
					{
						hudScreen.ActivateLunaCovenUI();
					}
				}
			}
		}

		if ( addedCard.HasDragonsHoardCardEffect() )
		{
			if ( screenManager != null )
			{
				var baseScreen = screenManager.GetScreen(ScreenName.Hud);
				if ( baseScreen is Hud hudScreen )
				{
					hudScreen.ActivateDragonsHoardUI();
				}
			}
		}
	}

	#endregion
}
