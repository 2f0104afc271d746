/// <summary>
/// Returns the extra equipment slots granted for a given equipment card and character.
/// </summary>
public interface IAddEquipmentLimitRelicEffect : IRelicEffect
{
	int GetAdditionalEquipmentSlots(CardState equipmentCard, CharacterState character);
}
