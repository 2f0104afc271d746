using System;

/// <summary>
/// Marks a serialized reference that must be set in the editor.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class AssertNotNullAttribute : Attribute
{
}
