using System.Collections.Generic;

// Something the Esc key (or a back button) can cancel.
public interface EscapableAction
{
    void Escaped();
}

// The Esc-key stack: Escape() removes the newest action and calls its Escaped().
// EscapeKey holds the key the escaped action was added with, so an action added under several keys knows which one ended.
public static class Escapable
{
    class Entry
    {
        public EscapableAction Action;
        public string Key;
        public bool BackButton;
    }

    static readonly List<Entry> Stack = new List<Entry>();
    public static string EscapeKey = "";

    public static void AddEscapable(EscapableAction a, bool addBackButton)
    {
        Stack.Add(new Entry { Action = a, Key = "", BackButton = addBackButton });
    }

    public static void AddEscapable(EscapableAction a, string key)
    {
        Stack.Add(new Entry { Action = a, Key = key });
    }

    public static void RemoveEscapable(EscapableAction a)
    {
        Stack.RemoveAll(e => e.Action == a);
    }

    public static void RemoveEscapable(EscapableAction a, string key)
    {
        Stack.RemoveAll(e => e.Action == a && e.Key == key);
    }

    public static void Escape()
    {
        if (Stack.Count == 0)
            return;
        Entry top = Stack[Stack.Count - 1];
        Stack.RemoveAt(Stack.Count - 1);
        EscapeKey = top.Key;
        top.Action.Escaped();
    }
}
