/// <summary>
/// Supplies the PropDescriptions that the editor inspector uses for this object.
/// </summary>
public interface IOverridesEditorInspectorDescriptions
{
	PropDescriptions CreateEditorInspectorDescriptions();
}
