/// <summary>
/// Enchant card effect: it records the enchanting character, refreshes enchantments and prepares
/// for preview.
/// </summary>
public interface ICardEffectEnchant : ICardEffect
{
	void SetEnchanterCharacter(CharacterState enchanterCharacter, ICoreGameManagers coreGameManagers);

	void OnUpdateEnchantments();

	void PrepareForPreview();
}
