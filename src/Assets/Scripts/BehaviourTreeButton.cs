/// <summary>
/// Subclass of TreeButton that declares no members, so all of its behaviour is inherited.
/// </summary>
public class BehaviourTreeButton : TreeButton
{
}
