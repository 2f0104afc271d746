/// <summary>
/// Holds one class data reference, which Reset sets back to null.
/// </summary>
public class InkStateData
{
    public ClassData classData;

    public void Reset()
    {
        classData = null;
    }
}
