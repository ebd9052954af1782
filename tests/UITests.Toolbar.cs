// The toolbar strip's option buttons each stand at a place of their own.
using System.Linq;
using UnityEngine;
using Xunit;

public partial class UITests {
    // A pointer at the middle of each option button of the scene's strip is over that button alone.
    [Fact]
    public void ToolbarStripButtonsEachHaveTheirOwnPlace() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.Step();
        IconToolbar toolbar = IconToolbar.Instance;
        RectTransform[] parts = { toolbar.ToggleVoxel.rectTransform, toolbar.ToggleBarChart.rectTransform,
            toolbar.TogglePictureInPicture.rectTransform, toolbar.ToggleAlarms.rectTransform, toolbar.HelpText.rectTransform };
        // Take(4) checks only the four option buttons. The help text is in the list only as
        // something their middles must not fall on.
        foreach (RectTransform button in parts.Take(4)) {
            // With a null camera the world point is taken as the screen point, as for an overlay
            // canvas.
            Vector2 middle = RectTransformUtility.WorldToScreenPoint(null, button.TransformPoint(button.rect.center));
            Assert.Equal(new[] { button }, parts.Where(p => RectTransformUtility.RectangleContainsScreenPoint(p, middle)).ToArray());
        }
    }
}
