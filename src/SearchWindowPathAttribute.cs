using System;

/// <summary>
/// The folder under which the editor's search window lists a card effect class.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class SearchWindowPathAttribute : Attribute
{
	public string Path { get; }

	public SearchWindowPathAttribute(string path)
	{
		Path = path;
	}
}
