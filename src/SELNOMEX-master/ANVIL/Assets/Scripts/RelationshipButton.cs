using UnityEngine;
using UnityEngine.EventSystems;

// On each button of the ConnectionEditor's list: which entry it stands for; a click selects it.
public class RelationshipButton : MonoBehaviour, IPointerClickHandler
{
    public ConnectionEditor CE;
    public int RelationshipIndex;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (CE != null)
            CE.RelSelected(RelationshipIndex);
    }
}
