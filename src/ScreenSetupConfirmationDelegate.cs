/// <summary>
/// Callback that receives the GrantResult of a screen setup confirmation.
/// </summary>
public delegate void ScreenSetupConfirmationDelegate(GrantResult result);
