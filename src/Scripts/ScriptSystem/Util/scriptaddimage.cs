/*
 * Opens a dynamic panel holding a UI Image and fills it with a picture fetched as an external
 * resource. Begin creates the panel and an empty Image child and applies the close and move
 * options. OnUpdate polls the resource each frame: a missing or failed resource finishes the step
 * with no picture, and a successful one builds a sprite, sizes the panel and image, then finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class scriptaddimage : ScriptStep
{
	public string Name;
	public string Image = "";
	public string CanBeMoved = "true";
	public string CanBeClosed = "true";
	public string Width = "300";
	public string Height = "300";
    public string Fullscreen = "False";
	ScriptSystem2.ScriptResource TextureResource = null;

	GameObject Panel;
	GameObject ImageObject;
	public override void Begin()
	{
		base.Begin();
		if (Image != null)
		{
			TextureResource = Parent.GetExternalResource(Image);
		}
		Panel = DynamicPanelHandler.CreatePanel(Name);

		// The child copies the panel's pose before parenting, so it starts aligned with the panel.
		ImageObject = new GameObject();
		ImageObject.transform.position = Panel.transform.position;
		ImageObject.transform.rotation = Panel.transform.rotation;
		ImageObject.transform.SetParent(Panel.transform);
		ImageObject.AddComponent<Image>();
		ImageObject.name = Name + " - Image";

		if (!ScriptStep.BoolActive(CanBeClosed))
		{
			Panel.GetComponent<DynamicPanel>().CloseButton.SetActive(false);
		}
		if (!ScriptStep.BoolActive(CanBeMoved))
		{
			Panel.GetComponent<DynamicPanel>().CanBeMoved = false;
		}
	
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		
		// A null resource or a failed download ends the step and leaves the panel empty.
		if (TextureResource == null || TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.failed)
		{
			Finished();
			return;
		}
		if (TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.success && Image != null)
		{
            // The texture is created at the downloaded size and filled from the content, and the
            // sprite covers the whole texture with its pivot at the bottom-left corner.
            Texture2D TextureToUse = new Texture2D(TextureResource.Content.texture.width, TextureResource.Content.texture.height);
            TextureResource.Content.LoadImageIntoTexture(TextureToUse);
            Rect SpriteRect = new Rect();
			SpriteRect.width = TextureResource.Content.texture.width;
			SpriteRect.height = TextureResource.Content.texture.height;
			Sprite NewSprite = Sprite.Create(TextureToUse, SpriteRect, Vector2.zero);
			Image TheImage = ImageObject.GetComponent<Image>();
			TheImage.sprite = NewSprite;

			RectTransform ImageRectTransform = ImageObject.GetComponent<RectTransform>();
			RectTransform RectTrans = Panel.GetComponent<RectTransform>();
            Vector2 ScaleVector = new Vector2();
            float FinalWidth;
            float FinalHeight;
			// Fullscreen stretches the panel's anchors over its parent and centres it; otherwise
			// Width and Height are parsed with the current culture, e.g. "300" gives 300 pixels.
			if (BoolActive(Fullscreen))
			{ 
				FinalWidth = Screen.width;
				FinalHeight = Screen.height;
				RectTrans.anchorMin = Vector2.zero;
				RectTrans.anchorMax = Vector2.one;
				RectTrans.pivot = new Vector2(0.5f, 0.5f);
				RectTrans.anchoredPosition3D = Vector3.zero;
			}
			else
			{
				FinalWidth = float.Parse(Width);
				FinalHeight = float.Parse(Height);
			}
			ScaleVector.x = FinalWidth;
			ScaleVector.y = FinalHeight;
			RectTrans.sizeDelta = ScaleVector;
			ImageRectTransform.sizeDelta = ScaleVector;
			
			ImageRectTransform.localScale = Vector3.one;
			// With raycasts off, clicks pass through the image to whatever lies behind it.
			TheImage.raycastTarget = false;
			Finished();
		}
	}
}
