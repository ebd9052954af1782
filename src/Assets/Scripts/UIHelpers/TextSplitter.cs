/*
 * Wraps text to a pixel width for IMGUI drawing by putting line breaks between space-separated
 * words, measuring with the given GUIStyle. The height of the result is left in a shared static
 * field.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextSplitter : MonoBehaviour
{
    /// <summary>
    /// Overwritten by every Split call with the height of the returned text, so read it right after
    /// the call.
    /// </summary>
    public static float TotalHeight = 0;

    public static string Split(string Splitter, float Width, GUIStyle S)
    {

        if (S.CalcSize(new GUIContent(Splitter)).x < Width)
        {
            TotalHeight = S.CalcHeight(new GUIContent(Splitter), Width);
            return Splitter;
        }
        string[] Segments = Splitter.Split(' ');

        string NewSegment = "";
        int WordCount = 0;

        for (int i = 0; i < Segments.Length; i++)
        {
            string NextWord;
            if (i == 0)
                NextWord = Segments[i];
            else
                NextWord = NewSegment + " " + Segments[i];

            // When adding this word would exceed Width, it starts a new line instead; a first word
            // that is too wide is kept whole.
            if (S.CalcSize(new GUIContent(NextWord)).x > Width)
            {
                if (WordCount == 0)
                {
                    NewSegment += Segments[i];
                    WordCount = 0;
                }
                else
                {
                    WordCount = 1;
                    NewSegment += "\n";
                    NewSegment += Segments[i];
                }
            }
            else
            {
                NewSegment = NextWord;
                WordCount = WordCount + 1;
            }
        }

        TotalHeight = S.CalcHeight(new GUIContent(NewSegment), Width);
        return NewSegment;

    }
}
