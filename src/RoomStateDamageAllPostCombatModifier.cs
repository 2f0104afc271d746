/*
 * After combat, plays the triggered VFX, then damages every hero in the room and afterwards every
 * monster. Each target is hit one at a time, by the modifier's integer parameter.
 */
using System.Collections;
using System.Collections.Generic;

public class RoomStateDamageAllPostCombatModifier : RoomStateModifierBase, IRoomStatePostCombatModifier
{
    public IEnumerator PostCombat(RoomState room, ICoreGameManagers coreGameManagers)
    {
        yield return ShowTriggeredVFX(room, coreGameManagers);


        // The pooled list is returned when the using block ends. Clearing it between the two teams
        // keeps heroes from being hit a second time in the monster pass.
        using(LansaLix.GenericPools.GetList(out List<CharacterState> charactersToProcess))
        {
            // Damage Heroes first
            room.AddCharactersToList(charactersToProcess, Team.Type.Heroes);

            yield return ApplyDamageToChars(charactersToProcess);

            // Damage Monsters second
            charactersToProcess.Clear();
            room.AddCharactersToList(charactersToProcess, Team.Type.Monsters);

            yield return ApplyDamageToChars(charactersToProcess);
        }
        
        IEnumerator ApplyDamageToChars(List<CharacterState> charactersToProcess)
        {
            foreach (CharacterState targetChar in charactersToProcess)
            {
                yield return targetChar.ApplyDamage(GetParamInt(), default, coreGameManagers.GetPlayerManager(), coreGameManagers.GetCardStatistics());
            }
        }
    }
}
