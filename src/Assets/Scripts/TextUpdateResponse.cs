/*
 * Copies the Text and Label strings onto two TextMesh components each frame, assigning only when
 * they differ, and shows or hides the main text object along with this component.
 */
using UnityEngine;

public class TextUpdateResponse : MonoBehaviour
{
    public TextMesh TM;
    public TextMesh LabelTM;
    public string Text;
    public string Label;
    void Start()
    {
        TM.text = Text;
        LabelTM.text = Label;
    }
	private void OnEnable()
	{
        if (TM!=null)
            TM.gameObject.SetActive(true);
	}
	private void OnDisable()
    {
        TM.gameObject.SetActive(false);
    }
    void Update()
    {
        if (Text!=TM.text)
        {
            TM.text = Text;
        }
        if (Label!=LabelTM.text)
        {
            LabelTM.text = Label;
        }
    }
}
