/*
 * Builds a bare ChangePopup by hand and checks how AddChange lays out its rows, picks each row's
 * arrow and drops rows once they are old enough.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public partial class AlarmsTests {
    /// <summary>The change pop-up as PointerOverlayUI's change pointer carries it: a title and an event row template
    /// (an "Icon" arrow and a text), whose copies stack under it.</summary>
    static ChangePopup Popup() {
        Engine.Fresh();
        var g = new GameObject("Change Pointer");
        g.AddComponent<RectTransform>();
        var popup = g.AddComponent<ChangePopup>();
        popup.Title = new GameObject("Title").AddComponent<Text>();
        popup.Event = new GameObject("Event");
        popup.Event.AddComponent<RectTransform>().SetParent(g.transform, false);
        new GameObject("Icon").AddComponent<Image>().transform.SetParent(popup.Event.transform, false);
        new GameObject("Text").AddComponent<Text>().transform.SetParent(popup.Event.transform, false);
        // The row template is switched off, so only its copies are shown.
        popup.Event.SetActive(false);
        // Circle is the sprite the test expects on rows of kind "change".
        popup.Circle = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        return popup;
    }

    [Fact]
    public void ChangeListStacksChangesWithTheirArrowsAndDropsThemAfterFourSeconds() {
        ChangePopup popup = Popup();
        popup.SetTitle("Pump 1");
        popup.AddChange("Flow 12", "up");
        // Waiting past 1 second makes the first change older than the two added after it.
        EngineLoop.RunUntil(() => Time.time > 1f);
        popup.AddChange("Running On", "change");
        popup.AddChange("Level 3", "down");

        Assert.Equal("Pump 1", popup.Title.text);
        Assert.Equal(3, popup.Changes.Count);
        Transform up = popup.Changes[0].Base.transform, change = popup.Changes[1].Base.transform, down = popup.Changes[2].Base.transform;
        Assert.Equal("Flow 12", up.GetComponentInChildren<Text>().text);
        // An "up" row's icon is rotated by 270 degrees, while a "down" row has no rotation and no
        // sprite.
        Assert.Equal(270f, up.Find("Icon").localEulerAngles.z, 1);
        Assert.Same(popup.Circle, change.Find("Icon").GetComponent<Image>().sprite);
        Assert.Equal(0f, down.Find("Icon").localEulerAngles.z, 1);
        Assert.Null(down.Find("Icon").GetComponent<Image>().sprite);
        // The third row sits at -40, so each row is 20 below the one before it.
        Assert.Equal(-40f, down.GetComponent<RectTransform>().anchoredPosition.y, 1);

        // At 4.5 seconds the first row is past four seconds old and has been dropped. The
        // remaining rows move up, so the first of them now sits at 0.
        EngineLoop.RunUntil(() => Time.time > 4.5f);
        Assert.Equal(new[] { "Running On", "Level 3" }, popup.Changes.ConvertAll(c => c.Name));
        Assert.Equal(0f, popup.Changes[0].Base.GetComponent<RectTransform>().anchoredPosition.y, 1);
    }
}
