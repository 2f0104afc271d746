using System.Collections.Generic;

/// <summary>
/// The inspector descriptions of an effect's parameter fields, by field name. Fields not named are
/// not shown.
/// </summary>
public sealed class PropDescriptions : Dictionary<string, PropDescription>
{
	/// <summary>
	/// For effects that have no parameters to show.
	/// </summary>
	public static PropDescriptions DisplayNone
	{
		get
		{
			return new PropDescriptions();
		}
	}
}
