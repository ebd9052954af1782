using System;

// One row of the info panel's values list. Sorted by group (ungrouped first), then, when Sort is assetfirst,
// the selected asset's own points (Source == LocalID) before those of other assets, then by source, type and name.
public class MeasurementPoint : IComparable
{
    public enum SortOrder
    {
        assetfirst
    }

    public static SortOrder Sort = SortOrder.assetfirst;
    public static string LocalID = "";

    public string Type, Name, Source, Class, Group, Secondary;
    public bool Live;
    public SharedProperty Prop;
    public int PropID;

    public int CompareTo(object obj)
    {
        MeasurementPoint O = (MeasurementPoint)obj;
        int C = string.Compare(Group ?? "", O.Group ?? "", StringComparison.OrdinalIgnoreCase);
        if (C != 0) return C;
        if (Sort == SortOrder.assetfirst)
        {
            bool Mine = Source == LocalID, Theirs = O.Source == LocalID;
            if (Mine != Theirs) return Mine ? -1 : 1;
        }
        C = string.Compare(Source, O.Source, StringComparison.Ordinal);
        if (C != 0) return C;
        C = string.Compare(Type, O.Type, StringComparison.Ordinal);
        if (C != 0) return C;
        return string.Compare(Name, O.Name, StringComparison.OrdinalIgnoreCase);
    }
}
