// A watcher of the live feed: DynamicServerSource hands every incoming change of its points to its monitors.
public interface IDSSSubscriber
{
    void DataChange(SharedProperty[] Properties, string Value);
    void DataChange(SharedProperty[] Properties, float Value);
}
