// The relationship list that RelationshipVis shows in place of the side panels while an asset's relationships are drawn.
using UnityEngine;
using UnityEngine.UI;

public static partial class ScenePanels {
    /// <summary>The relationships tab (RelationshipList, hidden until an asset's relationships are shown): a scrolled
    /// list whose row template is a button with its text; the side panels are the sidebar it stands in for.</summary>
    public static void Relationships(RelationshipVis vis, Transform overlay, GameObject sidebar) {
        GameObject root = Part("Relationship List", overlay, 300, false);
        vis.RelList = root.AddComponent<RelationshipList>();
        Transform content = Scrolled("Scroll", root.transform);
        vis.RelList.ButtonTemplate = Part("Relationship", content);
        vis.RelList.ButtonTemplate.AddComponent<Button>();
        Label("Text", vis.RelList.ButtonTemplate.transform);
        vis.Sidebar = sidebar;
    }
}
