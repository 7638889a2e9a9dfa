// Stand-in for the inspector attributes on the store's data fields (VisibleIf, SNVisible,
// SNMultiLine): they only tell an editor how to show a field, so here they just carry their
// arguments.
using System;

[AttributeUsage(AttributeTargets.Field)]
public class VisibleIfAttribute : Attribute
{
	public readonly string condition;

	public VisibleIfAttribute(string condition)
	{
		this.condition = condition;
	}
}

[AttributeUsage(AttributeTargets.Field)]
public class SNVisibleAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Field)]
public class SNMultiLineAttribute : Attribute
{
	public readonly int lines;

	public SNMultiLineAttribute(int lines)
	{
		this.lines = lines;
	}
}
