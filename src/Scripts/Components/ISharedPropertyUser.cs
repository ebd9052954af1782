// A MonoBehaviour that reads a SharedProperty: told when the property's value changes (SharedProperty.Notify).
public interface ISharedPropertyUser
{
    void PropertyUpdated();
}
