using UnityEngine;

// On the names of the relationship pointer wheel: turns the walker to that relationship.
public class ChangeRelInteraction : Interaction
{
    public string Relationship = "";

    public override void Interact(Interactor I)
    {
        DataCore.GetCore().GetComponent<DynamicLayoutManager>().FocusOn(-1, Relationship);
        Running = false;
    }
}
