/// <summary>
/// Pairs one AreaOfEffect with an array of SharedProperty values, storing both references as given.
/// </summary>
internal class AOEMapping {
    public AreaOfEffect AOE;
    public SharedProperty[] Props;

    public AOEMapping(AreaOfEffect E, SharedProperty[] Prp) {
        AOE = E;
        Props = Prp;
    }
}
