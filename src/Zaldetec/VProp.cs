/// <summary>
/// A plain pair of string fields, a name and its value, with no behaviour.
/// </summary>
public class VProp
{
    public string Name;
    public string Value;
}
