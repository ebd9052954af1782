/*
 * Shows a popup with one text field. PopupAt empties the field, sets the heading and placeholder,
 * places the panel near a target object and gives the field keyboard focus. Commit passes the
 * typed text to TextHandler and hides the popup; Cancel only hides it. Commit calls TextHandler
 * directly, so TextHandler must be assigned before Commit runs.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

public class PopupTextEntry : MonoBehaviour
{
    public InputField EntryField;
    public GameObject Panel, Canvas;
    public delegate void HandleTextEntry(string Content);
    public HandleTextEntry TextHandler;

    /// <summary>
    /// Depth-first name search that checks Parent first and returns the first match, or null if
    /// none.
    /// </summary>
    static public GameObject FindAssetNamed(string Name, GameObject Parent)
    {

        if (Parent.name == Name)
            return Parent;

        for (int i = 0; i < Parent.transform.childCount; i++)
        {
            GameObject G = FindAssetNamed(Name, Parent.transform.GetChild(i).gameObject);
            if (G != null)
                return G;
        }

        return null;

    }


    void Clear(GameObject Base)
    {
        EntryField.text = "";
    }

    /// <summary>
    /// Only empties the entry field; Base is passed through to Clear.
    /// </summary>
    public void UpdateList(GameObject Base)
    {
        Clear(Base);

    }

    public void Commit()
    {
        TextHandler(EntryField.text);
        gameObject.SetActive(false);
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }

    public enum AppearOnSide : int { left = 0, right = 1 };

    public void PopupAt(float x, float y, AppearOnSide Sid, GameObject G, string Title, string Placeholder)
    {
        GameObject ListPanelRoot = this.gameObject;

        UpdateList(ListPanelRoot);

        ListPanelRoot.SetActive(true);

        GameObject Heading = FindAssetNamed("Heading", ListPanelRoot);
        Text HeadingText = Heading.GetComponent<Text>();
        HeadingText.text = Title;

        GameObject Placeholders = FindAssetNamed("Placeholder", ListPanelRoot);
        Text PlaceholderText = Placeholders.GetComponent<Text>();
        PlaceholderText.text = Placeholder;


        RectTransform BoxT2 = G.GetComponent<RectTransform>();
        // This is the screen-space point of G's pivot.
        Vector2 Pos = RectTransformUtility.WorldToScreenPoint(null, BoxT2.transform.position);


        RectTransform BoxT = Panel.GetComponent<RectTransform>();

        if (Sid == AppearOnSide.left)
        {
            BoxT.pivot = new Vector2(0, 1);
        }
        else
        {
            BoxT.pivot = new Vector2(1, 1);
        }

        Vector2 PosX = G.GetComponent<RectTransform>().localToWorldMatrix.MultiplyPoint(new Vector2(Pos.x + x, Pos.y + y));
        Vector2 PosY = Canvas.GetComponent<RectTransform>().worldToLocalMatrix.MultiplyPoint(PosX);

        if (PosY.x < 0)
            PosY.x = 0;

        if (PosY.y < 0)
            PosY.y = 0;

        // Converts the target's screen point plus the offset into an 800x600 reference space. On a
        // 1600x1200 screen, (800,600) becomes (400,300).
        Vector2 OrigPos = new Vector2(Pos.x + x, Pos.y + y);

        OrigPos.x = OrigPos.x * (800.0f / Screen.width);
        OrigPos.y = OrigPos.y * (600.0f / Screen.height);

        BoxT.anchoredPosition = OrigPos;

        Vector2 Limit = new Vector2(Screen.width, Screen.height);
        float ScaleFactor = 800.0f / Screen.width;


        Limit.y *= ScaleFactor;

        // Adjust records how far the box's far corner, position plus size, exceeds Limit on each
        // axis.
        Vector2 Question = BoxT.anchoredPosition + BoxT.sizeDelta;
        Vector2 Adjust = Vector2.zero;

        if (Mathf.Abs(Question.x) > Limit.x)
            Adjust.x += Question.x - Limit.x;


        if (Mathf.Abs(Question.y) > Limit.y)
            Adjust.y += Question.y - Limit.y;

        // With a top pivot, a y smaller than the box height puts the bottom edge below zero.
        // Adding height minus y raises y to the height: for y=50 and height 120, Adjust.y gains
        // 70.
        if (BoxT.anchoredPosition.y < BoxT.sizeDelta.y)
            Adjust.y -= BoxT.anchoredPosition.y - BoxT.sizeDelta.y;


        Debug.Log("Original Position: " + BoxT.anchoredPosition + " Limit: " + Limit + " Adjusted: " + Question + " / " + Adjust);

        BoxT.anchoredPosition += Adjust;

        Vector3 ScreenPoint = RectTransformUtility.WorldToScreenPoint(null, new Vector3(x, y, 0));

        // Selects the field and activates it so typing goes straight into it without a click.
        EventSystem.current.SetSelectedGameObject(EntryField.gameObject, null);
        EntryField.ActivateInputField();
    }

}
