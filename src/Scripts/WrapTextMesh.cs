/*
 * RefitText splits the text on spaces and newlines, drops empty words and packs them greedily,
 * counting characters per line.
 */
using System.Text;
using UnityEngine;

// Word-wraps the TextMesh on this object to lines of at most LineLength characters.
public class WrapTextMesh : MonoBehaviour {
    public int LineLength = 30;

    public void RefitText() {
        TextMesh T = GetComponent<TextMesh>();
        StringBuilder Out = new StringBuilder();
        int Line = 0;
        foreach (string Word in T.text.Replace('\n', ' ').Split(' ')) {
            if (Word == "")
                continue;
            // With LineLength 10, "hello" then "world" needs 5+1+5=11, so it breaks; a longer word
            // stays whole.
            if (Line > 0 && Line + 1 + Word.Length > LineLength) {
                Out.Append('\n');
                Line = 0;
            } else if (Line > 0) {
                Out.Append(' ');
                Line++;
            }
            Out.Append(Word);
            Line += Word.Length;
        }
        T.text = Out.ToString();
    }
}
