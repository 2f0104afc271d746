/// <summary>
/// The notices shown over the screens, outside the scene.
/// </summary>
public sealed class PopupNotificationManagerScreenSpace : PopupNotificationManagerBase
{
}
