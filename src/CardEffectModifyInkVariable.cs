/*
 * Adds the configured amount to an integer variable in the story state and saves the story
 * immediately afterwards. The effect does not run in preview mode.
 */
using System.Collections;
using UnityEngine;

[SearchWindowPath("Misc")]
public class CardEffectModifyInkVariable : CardEffectBase
{
    public override bool CanApplyInPreviewMode => false;

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new()
        {
            [CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamStr)] = new("Variable Name"),
            [CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)] = new("Increase Value Amount"),
        };
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        string variableName = cardEffectState.GetParamStr();
        int increaseAmount = cardEffectState.GetParamInt();

        SaveManager saveManager = coreGameManagers.GetSaveManager();
        
        int currentValue = saveManager.StoryManager.InkWriter.GetVariable<int>(variableName);
        // Read-modify-write: a stored 3 with an amount of -1 becomes 2. The save on the next line
        // persists the new value.
        saveManager.StoryManager.InkWriter.SetVariable(variableName, currentValue + increaseAmount);
        saveManager.StoryManager.InkWriter.SaveCurrentStory();
        
        // Yields once before the effect ends, rather than finishing immediately.
        yield return null;
    }
}
