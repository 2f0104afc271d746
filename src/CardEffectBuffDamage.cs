/*
 * Raises each valid target's attack damage by an amount taken from the effect's int or range, and
 * lets the parent card's traits rewrite that amount for each target. ApplyEffect keeps the current
 * amount in the buffAmount field so GetActivatedDescription can format the popup text. For each
 * target it buffs and notifies. Outside preview, when the pyre heart is buffed through pyre
 * targeting, it also signals the new displayed pyre attack. TestEffect succeeds if any target
 * passes TestEffectOnTarget, which accepts the pyre heart or a living unit that can attack.
 */
using System.Collections;
using LansaLix;

[SearchWindowPath("Buff")]
public sealed class CardEffectBuffDamage : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt),
				new PropDescription("Buff Amount", "", null)
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.UseIntRange),
				new PropDescription("Use Range For Buff Amount", "", null)
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMinInt),
				new PropDescription("Min Buff Amount", "", null)
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMaxInt),
				new PropDescription("Max Buff Amount", "", null)
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMultiplier),
				new PropDescription("Range Multiplier", "", null)
			}
		};
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		SaveManager saveManager = coreGameManagers.GetSaveManager();
		// The amount is read once per play and reset to this base for each target, so trait
		// changes made for one target do not carry over to the next.
		int baseBuffAmount = cardEffectState.GetIntInRange();
		this.buffAmount = baseBuffAmount;
		foreach (CharacterState target in cardEffectParams.targets)
		{
			if (this.TestEffectOnTarget(cardEffectState, cardEffectParams, target, coreGameManagers))
			{
				this.buffAmount = baseBuffAmount;
				if (cardEffectState.GetParentCardState() != null)
				{
					CardTraitState.ApplyingDamageParameters applyingDamageParameters = default(CardTraitState.ApplyingDamageParameters);
					applyingDamageParameters.damage = this.buffAmount;
					applyingDamageParameters.damageType = Damage.Type.Default;
					// Traits run in order, and each one receives the previous trait's result. For
					// example, base 3, a first trait returning 5 and a second trait adding 1 to
					// its input give 6.
					foreach (CardTraitState cardTraitState in cardEffectState.GetParentCardState().GetTraitStates())
					{
						applyingDamageParameters.damage = this.buffAmount;
						this.buffAmount = cardTraitState.OnApplyingBuffDamageToUnit(applyingDamageParameters, coreGameManagers);
					}
				}
				target.BuffDamage(this.buffAmount, null, false);
				CardEffectBase.NotifyHealthEffectTriggered(saveManager, sysManagers.GetPopupNotificationManager(), this.GetActivatedDescription(cardEffectState), target.GetCharacterUI());
				if (!saveManager.PreviewMode && target.IsPyreHeart() && cardEffectState.GetTargetMode() == TargetMode.Pyre)
				{
					saveManager.pyreAttackChangedSignal.Dispatch(saveManager.GetDisplayedPyreAttack(), saveManager.GetDisplayedPyreNumAttacks());
				}
			}
		}
		yield break;
	}

	public override string GetActivatedDescription(CardEffectState cardEffectState)
	{
		return CardEffectBuffDamage.GetNotificationText(this.buffAmount);
	}

	public static string GetNotificationText(int amount)
	{
		if (CardEffectBuffDamage.ActivatedKey.HasTranslation())
		{
			// Amounts of zero or more use the add format and negative amounts use the default
			// format; the formatted number then fills the activated template.
			return string.Format(CardEffectBuffDamage.ActivatedKey.Localize(null), string.Format(((amount >= 0) ? PositiveEffectKey : NegativeEffectKey).Localize(null), amount));
		}
		return string.Empty;
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		foreach (CharacterState target in cardEffectParams.targets)
		{
			if (this.TestEffectOnTarget(cardEffectState, cardEffectParams, target, coreGameManagers))
			{
				return true;
			}
		}
		return false;
	}

	public override bool TestEffectOnTarget(CardEffectState cardEffectState, CardEffectParams cardEffectParams, CharacterState target, ICoreGameManagers coreGameManagers)
	{
		// The pyre heart is always accepted in real play. In preview it is rejected only when a
		// selected room exists and is not the pyre room.
		if (target.IsPyreHeart())
		{
			if (!coreGameManagers.GetSaveManager().PreviewMode)
			{
				return true;
			}
			RoomState selectedRoom = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
			if (selectedRoom != null && !selectedRoom.GetIsPyreRoom())
			{
				return false;
			}
			return true;
		}
		else
		{
			if (target.IsAlive && target.GetCanAttack())
			{
				return true;
			}
			return false;
		}
	}

	private static readonly string ActivatedKey = "CardEffectBuffDamage_Activated";

	private const string PositiveEffectKey = "TextFormat_Add";

	private const string NegativeEffectKey = "TextFormat_Default";

	private int buffAmount;
}
