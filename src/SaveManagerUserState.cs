/// <summary>
/// Three states in order: no user, user loading, user loaded.
/// </summary>
public enum SaveManagerUserState
{
	NoUser,
	UserLoading,
	UserLoaded
}
