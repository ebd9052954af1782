/*
 * Builds a two-branch tree of text entries, headed "Assets" and "Properties", from the
 * AssetBindingDetails lists, then hands layout to the base TreeList, and handles activation of an
 * entry. Each heading is inserted into Objects directly before its own children. Headings start
 * visible and collapsed, and their children start hidden. Activating an entry whose string matches
 * a child asset stores this list's GameObject in AssetLinks under that name.
 */
using UnityEngine;

public class BehaviourTreeList : TreeList
{
    public AssetBindingDetails ABD;
    public BehaviourModelList ModelLst;
 
    public override void TreeUpdated(ref float ypos)
    {
        TreeItem baseItem = new TreeItem();
        baseItem.Text = "Assets";

        TreeListItem baseTI = new TreeListItem(baseItem, null);
        Objects.Insert(0, baseTI);

        baseTI.Expanded = false;
        baseTI.Visible = TreeListItem.VisibilityStatus.visible;

        // j is the next insert index in Objects; it starts at 1 because the Assets heading took
        // index 0, so with two child assets the Properties heading lands at index 3.
        int j = 1;
        foreach (string s in ABD.ChildAssets) {
            TreeItem sTI = new TreeItem();
            sTI.Text = s;
            baseItem.Children.Add(sTI);

            TreeListItem TLI = new TreeListItem(sTI, baseTI);
            TLI.Visible = TreeListItem.VisibilityStatus.hidden;
            Objects.Insert(j, TLI);
            j++;
        }

        baseItem = new TreeItem();
        baseItem.Text = "Properties";

        baseTI = new TreeListItem(baseItem, null);
        Objects.Insert(j, baseTI);

        baseTI.Expanded = false;
        baseTI.Visible = TreeListItem.VisibilityStatus.visible;
        j++;


        foreach (string s in ABD.Properties)
        {
            TreeItem sTI = new TreeItem();
            sTI.Text = s;
            baseItem.Children.Add(sTI);

            TreeListItem TLI = new TreeListItem(sTI, baseTI);
            Objects.Insert(j, TLI);
            TLI.Visible = TreeListItem.VisibilityStatus.hidden;
            j++;
        }


        // Called last, after every heading and child has been inserted.
        base.TreeUpdated(ref ypos);
    }

    public override void ObjectActivated(object O)
    {
        // The cast requires O to be a string; any other type throws InvalidCastException.
        string Child = (string)O;
        foreach (string s in ABD.ChildAssets) { 
            if (Child == s) {
                // A name that appears more than once in ChildAssets just repeats the same
                // assignment.
                ABD.AssetLinks[Child] = this.gameObject;
            }
        }

        Debug.Log(O);
    }
}
