/*
 * Cycles a tooltip panel through a queue of named items by fading each item's highlight image and
 * caption in, holding them, then fading them out before moving to the next item. Start gathers
 * every child object except the text as a highlighter, and an item is matched to a highlighter by
 * the object's name. Restart rewinds the cycle to the first item. Update runs a three-state fade
 * machine timed from TimeOnPoint. Toggle shrinks or grows the panel's height, and while the panel
 * is minimized Update shows a fixed caption instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Instructionator : MonoBehaviour
{
	public List<QueueItem> Queue = new List<QueueItem>();
	float TimeOnPoint = -1f;
	public float LingerTime = 2f;
	public Color InactiveColor;
	public Color ActiveColor;
	private Image MovingFrom;
	private Image MovingTo;
	private int ItemIndex;
	private GameObject[] Highlighters;
	public Text Texter;
	public float MaxHeight = 160f;
	public float MinHeight = 30f;

	// Use this for initialization
	void Start ()
	{
		List<GameObject> Temp = new List<GameObject>();
		for (int i = 0; i < transform.childCount; i++)
		{
			if (transform.GetChild(i).gameObject != Texter.gameObject)
			{
				Temp.Add(transform.GetChild(i).gameObject);
			}
		}
		Highlighters = Temp.ToArray();

		TimeOnPoint = Time.time;

		QueueItem I = new QueueItem();
		I.Name = "Move";
		// This must equal a child object's name for that child's image to be lit.
		I.Highlight = "4682";
		Queue.Add(I);
		Restart();
	}

	void OnEnable()
	{
		Restart();
	}

	public void Restart()
	{
		State = 1;
		TimeOnPoint = Time.time;
		ItemIndex = 0;
		MovingTo = null;
		MovingFrom = null;
		
		// OnEnable runs before Start, so Highlighters is still null on the first call; Start calls
		// Restart again once the highlighters are collected.
		if (Highlighters == null)
		{
			return;
		}
		
		for (int i = 0; i < Highlighters.Length; i++)
		{
			if (Highlighters[i].name == Queue[0].Highlight)
			{
				MovingTo = Highlighters[i].GetComponent<Image>();
			}

			Highlighters[i].GetComponent<Image>().color = InactiveColor;
		}
		Texter.text = Queue[0].Name;
	}

	int State = 1;
	bool Minimized;
	// -1 is fade out, 0 is hold, 1 is fade in
	// Update is called once per frame
	void Update ()
	{
		if (!Minimized)
		{
			if (State == 1)
			{
				// A fade lasts half a second because the doubled elapsed time reaches 1 at 0.5 s;
				// at 0.25 s Diff is 0.5, halfway between the colours.
				float Diff = (Time.time - TimeOnPoint) * 2f;
				if (Diff > 1f)
				{
					Diff = 1f;
				}
				MovingTo.color = Color.Lerp(InactiveColor, ActiveColor, Diff);
				Texter.color = new Color(1f, 1f, 1f, Diff);
				// Diff is clamped to exactly 1f above, so this equality check is reached when the
				// fade ends.
				if (Diff == 1f)
				{
					State = 0;
					TimeOnPoint = Time.time;
					MovingFrom = MovingTo;
				}
			}

			if (State == -1)
			{
				float Diff = (Time.time - TimeOnPoint) * 2f;
				if (Diff > 1f)
				{
					Diff = 1f;
				}
				MovingFrom.color = Color.Lerp(ActiveColor, InactiveColor, Diff);
				Texter.color = new Color(1f, 1f, 1f, 1f - Diff);
				if (Diff == 1f)
				{
					State = 1;
					TimeOnPoint = Time.time;
					ItemIndex++;
					// Wraps back to the first item, so the queue repeats endlessly.
					if (ItemIndex >= Queue.Count)
					{
						ItemIndex = 0;
					}

					Texter.text = Queue[ItemIndex].Name;

					for (int i = 0; i < Highlighters.Length; i++)
					{
						if (Highlighters[i].name == Queue[ItemIndex].Highlight)
						{
							MovingTo = Highlighters[i].GetComponent<Image>();
						}
					}
				}
			}

			if (State == 0)
			{
				if (Time.time - TimeOnPoint > LingerTime)
				{
					State = -1;
					TimeOnPoint = Time.time;
				}
			}
		}
		else
		{
			Texter.color = new Color(1f, 1f, 1f, 1f);
			Texter.text = "Tool Tips";
		}
	}

	public void Toggle()
	{
		RectTransform TRect = GetComponent<RectTransform>();
		Vector2 TSize = TRect.sizeDelta;
		// Heights strictly between MinHeight and MaxHeight leave the size and Minimized unchanged.
		if (TSize.y >= MaxHeight)
		{
			TSize.y = MinHeight;
			Minimized = true;
		}
		else if (TSize.y <= MinHeight)
		{
			TSize.y = MaxHeight;
			Minimized = false;
		}
		TRect.sizeDelta = TSize;
	}

	public class QueueItem
	{
		public string Name;
		public string Highlight;
	}
}
