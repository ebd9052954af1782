/*
 * Awake stores this component as the one static instance and fills two lists from the scene: every
 * Identity marked Searchable, and each distinct tag found on any Tagged component. The static
 * Search methods all go through that instance and return an empty array, or null for the id
 * lookup, when there is none. The lists are a snapshot, so assets added later stay unfound until
 * Reload runs again. Name matches ignore case, and tag results come before asset results.
 */
using System.Collections.Generic;
using UnityEngine;

// The index of the environment's assets by name (Identity.Name), ARDI id and tag (Tagged), rebuilt by the builders
// (Reload, or the static Refresh) once the assets are loaded. A tag found by a search comes back as a "Group" result.
public class SearchIndex : MonoBehaviour
{
    public class SearchResult
    {
        public string Name;
        public string Desc;
        public GameObject GO;
    }

    /// <summary>
    /// Each Awake overwrites this, so the most recently awoken index is the one the static calls
    /// use.
    /// </summary>
    static SearchIndex Instance;
    List<Identity> Assets = new List<Identity>();
    List<string> Tags = new List<string>();

    void Awake()
    {
        Instance = this;
        Reload();
    }

    public static void Refresh()
    {
        if (Instance != null)
            Instance.Reload();
    }

    public void Reload()
    {
        Assets.Clear();
        foreach (Identity I in FindObjectsOfType<Identity>())
            if (I.Searchable)
                Assets.Add(I);
        // A tag carried by several objects is stored once, in the order it was first met.
        Tags.Clear();
        foreach (Tagged T in FindObjectsOfType<Tagged>())
            foreach (string S in T.Tags)
                if (!Tags.Contains(S))
                    Tags.Add(S);
    }

    /// <summary>
    /// A null name never matches; for example, "pump" matches "Feed Pump 2" unless Exact, which
    /// needs the whole name to be equal, ignoring case.
    /// </summary>
    static bool Matches(string Name, string Text, bool Exact)
    {
        if (Name == null)
            return false;
        return Exact ? Name.ToLower() == Text.ToLower() : Name.ToLower().Contains(Text.ToLower());
    }

    public SearchResult[] SearchFor(string Text, bool WithTags, bool Exact)
    {
        List<SearchResult> Results = new List<SearchResult>();
        if (WithTags)
            foreach (string T in Tags)
                if (Matches(T, Text, Exact))
                    Results.Add(new SearchResult() { Name = T, Desc = "Group" });
        // Unity reports destroyed objects as null, so assets removed since the last Reload are
        // skipped.
        foreach (Identity I in Assets)
            if (I != null && Matches(I.Name, Text, Exact))
                Results.Add(new SearchResult() { Name = I.Name, Desc = I.Description, GO = I.gameObject });
        return Results.ToArray();
    }

    public SearchResult[] SearchForID(int ID)
    {
        List<SearchResult> Results = new List<SearchResult>();
        foreach (Identity I in Assets)
            if (I != null && I.ARDIID == ID)
                Results.Add(new SearchResult() { Name = I.Name, Desc = I.Description, GO = I.gameObject });
        return Results.ToArray();
    }

    public static SearchResult[] Search(string Text)
    {
        return Search(Text, false, false);
    }

    public static SearchResult[] SearchWithTags(string Text)
    {
        return Search(Text, true, false);
    }

    public static SearchResult[] Search(string Text, bool WithTags, bool Exact)
    {
        if (Instance == null)
            return new SearchResult[0];
        return Instance.SearchFor(Text, WithTags, Exact);
    }

    // The asset of an ARDI id: its primary identity before any secondary one.
    public static SearchResult Search(int ID)
    {
        if (Instance == null)
            return null;
        // Given results [secondary A, primary B] this returns B; given [secondary A, secondary C]
        // it keeps the first secondary, A.
        SearchResult Found = null;
        foreach (SearchResult R in Instance.SearchForID(ID))
        {
            if (!R.GO.GetComponent<Identity>().Secondary)
                return R;
            if (Found == null)
                Found = R;
        }
        return Found;
    }
}
