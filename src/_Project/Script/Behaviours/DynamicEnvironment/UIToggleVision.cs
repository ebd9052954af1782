using UnityEngine;

//Display-option toggle button: flips one PropertyDisplay option and shows the state it is in (one object per state)
public class UIToggleVision : MonoBehaviour
{
    public PropertyDisplay.VisionOption Option;
    public GameObject[] StateObjects = new GameObject[0];
    public int State = 1;

    public void Toggle()
    {
        SetState(PropertyDisplay.Instance.ToggleVisionOption(Option));
    }

    public void SetState(int S)
    {
        State = S;
        for (int i = 0; i < StateObjects.Length; i++)
            StateObjects[i].SetActive(i == S);
    }
}
