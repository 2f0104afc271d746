/*
 * Turns each card effect listed in the modifier data into a CardEffectState once, at Initialize.
 * Before combat it plays the triggered VFX, then applies that same list through the combat manager
 * to this room's index.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class RoomStateAddEffectPreCombatModifier : RoomStateModifierBase, IRoomStatePreCombatModifier
{
    List<CardEffectState> _effects = new List<CardEffectState>();

    public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
    {
        base.Initialize(roomModifierData, coreGameManagers);

        foreach (CardEffectData effect in roomModifierData.GetParamCardEffectData())
        {
            CardEffectState state = new CardEffectState();
            state.Setup(effect, null, null);
            _effects.Add(state);
        }
    }

    /// <summary>
    /// Always false, so this modifier reports itself as not applicable in preview mode.
    /// </summary>
    public bool CanApplyInPreviewMode { get { return false; } }
    
    public IEnumerator PreCombat(RoomState room, ICoreGameManagers coreGameManagers)
    {
        CombatManager combatManager = coreGameManagers.GetCombatManager();

        yield return ShowTriggeredVFX(room, coreGameManagers);

        // This starts only once the VFX coroutine has finished, because both steps are yielded in
        // turn.
        yield return combatManager.ApplyEffects(_effects, room.GetRoomIndex());
    }
}
