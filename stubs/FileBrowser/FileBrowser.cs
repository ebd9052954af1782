// Stand-in for the IMGUI FileBrowser Unity asset: no window is drawn; the file the user would pick is given through Pick().
using System.Collections.Generic;
using System.IO;

public class FileBrowser {
    public List<string> extensions = new List<string>();
    public FileInfo outputFile;
    static string picked;
    static bool done;

    // What the user picks in the next browser shown (null = cancel).
    public static void Pick(string path) { picked = path; done = true; }

    // Draws the browser; true once the user picked a file or cancelled (outputFile null).
    public bool draw() {
        if (!done) return false;
        done = false;
        outputFile = picked != null && (extensions.Count == 0 || extensions.Contains(Path.GetExtension(picked).ToLowerInvariant())) ? new FileInfo(picked) : null;
        return true;
    }
}
