// Stand-in for Malee ReorderableList (Malee): marks a list field to be shown reorderable in the editor; nothing at run time.
using System;

namespace Malee
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ReorderableAttribute : Attribute
	{
		public ReorderableAttribute(string elementNameProperty, string elementNameOverride, string elementIconPath)
		{
		}
	}
}
