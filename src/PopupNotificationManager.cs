/// <summary>
/// The notices shown in the scene, over the units.
/// </summary>
public sealed class PopupNotificationManager : PopupNotificationManagerBase
{
}
