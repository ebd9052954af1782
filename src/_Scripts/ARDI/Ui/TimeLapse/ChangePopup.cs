/*
 * Shows a short-lived stack of change entries, each a clone of the Event template placed under the
 * same parent. AddChange clones and labels an entry, then lays the stack out again. Update counts
 * each entry's Timing down from four seconds, destroys expired entries and lays the stack out
 * again when any were removed. ShuffleChanges places entry i 20 * i units below the template, so
 * the third entry sits 40 units lower.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ChangePopup : MonoBehaviour {

   public List<Change> Changes = new List<Change>();
    public Text Title;
    public GameObject Event;
    public Sprite OtherArrow;
    public Sprite Circle;

    public void SetTitle(string tit) { Title.text = tit; }
    private bool Reshuffle = false;

	// Use this for initialization
	void Start () {
    }

    private void ShuffleChanges() { 
        Vector2 Base =  Event.GetComponent<RectTransform>().anchoredPosition;
        int i = 0;
        foreach(Change NewChange in Changes)
        {
            
            RectTransform RT = NewChange.Base.GetComponent<RectTransform>();
            RT.anchoredPosition = new Vector2(Base.x, Base.y - (20 * i));
            // Scale is reset because SetParent keeps world scale, which can leave the clone scaled
            // by the parent's transform.
            RT.localScale = Vector3.one;
            i += 1;
        }

    }

    public class Change{
        public enum ChangeType
        {
            up,
            down,
            state
        }
        public string Name;
        public GameObject Base;
        public ChangeType Style = ChangeType.state;
        public float Timing = 4;
        public Change(string name, string style) {
            Name = name;
            Style = ChangeType.state;
        }
    }
    public void AddChange(string Name, string Style)
    {
        Change ThisChange = new Change(Name,Style);

        ThisChange.Base = GameObject.Instantiate(Event);
        ThisChange.Base.SetActive(true);
        ThisChange.Base.transform.SetParent( Event.transform.parent );
        RectTransform childIcon = null;
        // The search includes the clone's root, and the up and change styles need an object named
        // Icon.
        RectTransform[] objs = ThisChange.Base.GetComponentsInChildren<RectTransform>();
        foreach(RectTransform RT in objs)
        {
            if (RT.name == "Icon")
            {
                childIcon = RT;
                break;
            }
        }
        // The up style rotates the icon by -90 degrees and the change style swaps in the Circle
        // sprite; other styles keep the template's icon.
        if (Style == "up") { childIcon.localRotation = Quaternion.Euler(0, 0, -90); }
        if (Style == "change") {
           childIcon.GetComponent<Image>().sprite = Circle;
        }

        ThisChange.Base.GetComponentInChildren<Text>().text = Name;

        Changes.Add(ThisChange);

        ShuffleChanges();
    }

	// Update is called once per frame
	void Update () {

        Reshuffle = false;

        for (int i =0; i < Changes.Count; i++)
        {
            Changes[i].Timing -= Time.deltaTime;
            if (Changes[i].Timing < 0)
            {
                GameObject.Destroy(Changes[i].Base);
                Changes.RemoveAt(i);
                // Stepping back after RemoveAt stops the entry that slid into slot i from being
                // skipped.
                i -= 1;
                Reshuffle = true;
            }

        }
        if (Reshuffle) { ShuffleChanges();
            Reshuffle = false;
        }


	}
}
