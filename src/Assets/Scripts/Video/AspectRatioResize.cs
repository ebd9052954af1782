using UnityEngine;

public class AspectRatioResize : MonoBehaviour
{
    public GameObject TargetPanel;

    RectTransform RT;
    // Start is called before the first frame update
    void Start()
    {
        RT = TargetPanel.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
