/// <summary>
/// Bundles a dead character, its attacker and attacking card, and managers.
/// </summary>
public sealed class CharacterDeathParams
{
	public CharacterState deadCharacter;
	public CharacterState attackingCharacter;
	public CardState attackingCard;
	public ICoreGameManagers coreGameManagers;
	public PopupNotificationManager popupNotificationManager;
}
