using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class A9UITests {
    static RectTransform Row(Transform parent, string name, float height, bool active) {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent);
        var rt = go.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(200, height);
        go.SetActive(active);
        return rt;
    }

    [Fact]
    public void CollapsibleSetShowsItsRowsThroughTheVerticalManagerAndShufflesTheRestDown() {
        Engine.Fresh(0.1f);
        var canvas = new GameObject("Panel", typeof(RectTransform));
        var manager = canvas.AddComponent<UIVerticalManager>();
        manager.ExpandMax = 100; manager.ExpandPadding = 20;
        manager.ExpandScroller = new GameObject("Scroller", typeof(RectTransform));
        manager.ExpandBackground = new GameObject("Background", typeof(RectTransform));
        RectTransform header = Row(canvas.transform, "Header", 30, true);
        RectTransform a = Row(canvas.transform, "A", 20, false), b = Row(canvas.transform, "B", 20, false);
        RectTransform footer = Row(canvas.transform, "Footer", 40, true);
        foreach (var rt in new[] { header, a, b, footer }) manager.AddElement(rt);
        manager.Initialise();
        var set = header.gameObject.AddComponent<CollapsibleSet>();
        set.Manager = manager;
        set.ToggleIcon = Row(header, "Icon", 10, true);
        set.AddChild(a.gameObject); set.AddChild(b.gameObject);
        Assert.Equal(-35, footer.anchoredPosition.y, 3);

        set.Toggle();
        EngineLoop.RunFrames(10);
        Assert.True(a.gameObject.activeSelf && b.gameObject.activeSelf);
        Assert.Equal(-85, footer.anchoredPosition.y, 3);
        Assert.Equal(130, manager.ExpandScroller.GetComponent<RectTransform>().sizeDelta.y, 3);
        float f = LargeScreenSupport.Factor;
        Assert.Equal(100 * f + 20 * f, manager.ExpandBackground.GetComponent<RectTransform>().sizeDelta.y, 3);
        Assert.Equal(270, set.ToggleIcon.eulerAngles.z, 1);

        set.Toggle();
        EngineLoop.RunFrames(10);
        Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf);
        Assert.Equal(-35, footer.anchoredPosition.y, 3);
    }
}
