using UnityEngine;

/// <summary>
/// A row of a StringList: the string it shows.
/// </summary>
public class StringListButton : MonoBehaviour
{
    public string Text;
}
