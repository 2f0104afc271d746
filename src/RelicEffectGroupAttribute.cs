/*
 * Marks a class with one RelicEffectFieldGroup, set once at construction.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RelicEffectGroupAttribute : Attribute
{
	public RelicEffectFieldGroup Group { get; }

	public RelicEffectGroupAttribute(RelicEffectFieldGroup group)
	{
		Group = group;
	}
}
