/// <summary>
/// Relic effect bound to a character trigger that can ask to hide its trigger tooltip.
/// </summary>
public interface ITriggerRelicEffect {
    CharacterTriggerData.Trigger GetTrigger();
    bool HideTriggerTooltip();
}
