/*
 * Each faded renderer gets one FadedItem in AllItems, which holds its original shaders and
 * colours. FadeItem and UnFadeItem only set a target alpha and a duration through Begin, and
 * Update does the easing frame by frame. An item leaves AllItems once it is back at full alpha or
 * its object is gone. Cancel sets Cancelling, so Exceptions is emptied only after the last item
 * has been restored.
 */
using System.Collections.Generic;
using UnityEngine;

// Fades parts of the scene (after FaderSystemOld): a faded renderer gets a transparent shader (Swapping, else
// DefaultShader) and its alpha eases to the asked amount; at 0 the renderer and collider are switched off, back at 1
// the original shaders and colours return. AllBut fades everything but the Exceptions; Cancel brings all back.
public class FaderSystem : MonoBehaviour
{
    /// <summary>
    /// State of one faded renderer. Initial and Amount are the start and target alpha of the
    /// running ease, and Current is the alpha last set. Shaders, InitialColours and AlphaColours
    /// run parallel to the renderer's materials.
    /// </summary>
    class FadedItem
    {
        public GameObject Obj;
        public Renderer R;
        public Shader[] Shaders;
        public Color[] InitialColours;
        public string[] AlphaColours;
        public float Initial = 1f;
        public float Amount = 1f;
        public float Current = 1f;
        public float Timestamp;
        public float Duration = 1f;
        public bool Active;
        public bool RendererDisabled;
    }

    public List<GameObject> Exceptions = new List<GameObject>();
    public ShaderSwapOld[] Swapping = new ShaderSwapOld[0];
    public Shader DefaultShader;
    public string DefaultAlphaColour = "_Color";
    public float DefaultAlpha = 0.1f;
    public int SafeLayer = 13;
    public bool Cancelling = false;
    public bool VRFadedOut = false;

    private Dictionary<GameObject, FadedItem> AllItems = new Dictionary<GameObject, FadedItem>();
    /// <summary>
    /// The original local scale of each transform that MagnifyExcepted has scaled, so repeated
    /// calls don't compound and Cancel can put it back.
    /// </summary>
    private Dictionary<Transform, Vector3> Magnified = new Dictionary<Transform, Vector3>();
    /// <summary>
    /// True only when AllBut itself turned off the main camera's skybox, so Cancel re-enables only
    /// a skybox this class disabled.
    /// </summary>
    private bool DisabledSkybox = false;

    public void AddException(GameObject G)
    {
        if (!Exceptions.Contains(G))
            Exceptions.Add(G);
    }

    public void ExceptAll(GameObject G)
    {
        if (G.GetComponent<Renderer>() != null)
            AddException(G);
        for (int i = 0; i < G.transform.childCount; i++)
            ExceptAll(G.transform.GetChild(i).gameObject);
    }

    /// <summary>
    /// With Children false the loop checks only G itself; with true it climbs every ancestor, so an
    /// object under an excepted parent counts as excepted.
    /// </summary>
    bool IsExcepted(GameObject G, bool Children)
    {
        for (Transform T = G.transform; T != null; T = Children ? T.parent : null)
            if (Exceptions.Contains(T.gameObject))
                return true;
        return false;
    }

    // Fades everything but the exceptions (with Children, the parts under an exception are spared too).
    public void AllBut(bool Children)
    {
        foreach (GameObject G in FindObjectsOfType<GameObject>())
        {
            // Objects already in AllItems are skipped, so a second AllBut does not restart their
            // fades.
            if (G.layer == SafeLayer || IsExcepted(G, Children) || AllItems.ContainsKey(G))
                continue;
            // Children is false because FindObjectsOfType already visits every object; objects
            // holding a Light are never faded here.
            if (G.GetComponent<Light>() == null)
                FadeItem(G, DefaultAlpha, false);
        }
        DisabledSkybox = false;
        Skybox K = Camera.main != null ? Camera.main.GetComponent<Skybox>() : null;
        if (K != null)
        {
            DisabledSkybox = true;
            K.enabled = false;
        }
    }

    public void FadeItem(GameObject G, float Amount, bool Children = true)
    {
        FadeItem(G, Amount, Children, false, 1000);
    }

    // Immediate: no easing. Milliseconds: how long the easing takes.
    public void FadeItem(GameObject G, float Amount, bool Children, bool Immediate, int Milliseconds)
    {
        if (Children)
            for (int i = 0; i < G.transform.childCount; i++)
                FadeItem(G.transform.GetChild(i).gameObject, Amount, true, Immediate, Milliseconds);
        Renderer R = G.GetComponent<Renderer>();
        if (R == null)
            return;
        Exceptions.Remove(G);
        FadedItem FI;
        // Originals are captured only on an object's first fade, so later fades reuse the record
        // and the saved shaders are never overwritten by the transparent ones.
        if (!AllItems.TryGetValue(G, out FI))
        {
            FI = new FadedItem() { Obj = G, R = R };
            // A renderer that starts switched off counts as fully faded (Current 0) and is
            // switched on, so the ease starts from zero.
            if (!R.enabled)
            {
                FI.Current = 0;
                R.enabled = true;
            }
            Material[] M = R.materials;
            FI.Shaders = new Shader[M.Length];
            FI.InitialColours = new Color[M.Length];
            FI.AlphaColours = new string[M.Length];
            for (int j = 0; j < M.Length; j++)
            {
                FI.Shaders[j] = M[j].shader;
                FI.AlphaColours[j] = DefaultAlphaColour;
                // The alpha colour property is DefaultAlphaColour unless a ShaderSwapOld entry
                // matches the original shader's name; when several entries match, the last one
                // wins.
                foreach (ShaderSwapOld SS in Swapping)
                    if (M[j].shader != null && SS.OriginalShaderName == M[j].shader.name)
                        FI.AlphaColours[j] = SS.AlphaColour;
                FI.InitialColours[j] = M[j].GetColor(FI.AlphaColours[j]);
            }
            AllItems.Add(G, FI);
        }
        // The target is still 1 only for a new record or one last sent back to full alpha, so
        // transparent shaders go on when a fade-out starts and not again while the object is
        // faded.
        if (FI.Amount == 1f)
            SwapShaders(FI);
        R.enabled = true;
        Begin(FI, Amount, Immediate ? 0f : Milliseconds / 1000f);
    }

    void SwapShaders(FadedItem FI)
    {
        Material[] M = FI.R.materials;
        for (int j = 0; j < M.Length; j++)
        {
            Shader S = DefaultShader;
            foreach (ShaderSwapOld SS in Swapping)
                if (FI.Shaders[j] != null && SS.OriginalShaderName == FI.Shaders[j].name)
                    S = SS.TargetShader;
            if (S != null)
                M[j].shader = S;
        }
    }

    void Begin(FadedItem FI, float Amount, float Duration)
    {
        // Starting from the alpha last set rather than the old target lets a fade reverse midway
        // without a jump.
        FI.Initial = FI.Current;
        FI.Amount = Amount;
        FI.Timestamp = Time.time;
        FI.Duration = Duration;
        FI.Active = true;
    }

    public void UnFadeItem(GameObject G, bool Children = true)
    {
        if (Children)
            for (int i = 0; i < G.transform.childCount; i++)
                UnFadeItem(G.transform.GetChild(i).gameObject, true);
        if (!G.activeSelf)
            G.SetActive(true);
        if (G.GetComponent<Collider>() != null)
            G.GetComponent<Collider>().enabled = true;
        FadedItem FI;
        if (AllItems.TryGetValue(G, out FI))
        {
            FI.R.enabled = true;
            if (FI.Amount != 1f)
                Begin(FI, 1f, 1f);
        }
        else if (G.GetComponent<Renderer>() != null && !G.GetComponent<Renderer>().enabled)
        {
            // A renderer switched off by other code enters as a zero-alpha item, with shaders
            // swapped and renderer enabled, and then eases up to 1 over one second.
            FadeItem(G, 0, false);
            FI = AllItems[G];
            FI.Current = 0;
            Begin(FI, 1f, 1f);
            FI.RendererDisabled = true;
        }
    }

    public void Cancel()
    {
        foreach (FadedItem FI in AllItems.Values)
        {
            if (FI.Obj == null)
                continue;
            FI.R.enabled = true;
            if (FI.Obj.GetComponent<Collider>() != null)
                FI.Obj.GetComponent<Collider>().enabled = true;
            Begin(FI, 1f, FI.Duration > 0 ? FI.Duration : 1f);
        }
        foreach (KeyValuePair<Transform, Vector3> M in Magnified)
            if (M.Key != null)
                M.Key.localScale = M.Value;
        Magnified.Clear();
        if (DisabledSkybox)
        {
            Skybox K = Camera.main != null ? Camera.main.GetComponent<Skybox>() : null;
            if (K != null)
                K.enabled = true;
            DisabledSkybox = false;
        }
        Cancelling = true;
    }

    // Ends every running fade now.
    public void Commit()
    {
        foreach (FadedItem FI in AllItems.Values)
            if (FI.Active)
                FI.Timestamp = Time.time - FI.Duration;
        Update();
    }

    // Scales up the excepted objects (the outermost ones, so parts are not scaled twice); Cancel returns them.
    public void MagnifyExcepted(float Amount)
    {
        foreach (GameObject G in Exceptions)
        {
            if (G == null || (G.transform.parent != null && IsExcepted(G.transform.parent.gameObject, true)))
                continue;
            if (!Magnified.ContainsKey(G.transform))
                Magnified.Add(G.transform, G.transform.localScale);
            // Scaling always starts from the stored original, so calling with Amount 2 twice
            // leaves the object at double size, not four times.
            G.transform.localScale = Magnified[G.transform] * Amount;
        }
    }

    void SetAlpha(FadedItem FI, float A)
    {
        FI.Current = A;
        Material[] M = FI.R.materials;
        for (int j = 0; j < M.Length && j < FI.AlphaColours.Length; j++)
        {
            Color C = FI.InitialColours[j];
            M[j].SetColor(FI.AlphaColours[j], new Color(C.r, C.g, C.b, A));
        }
    }

    void Update()
    {
        foreach (FadedItem FI in new List<FadedItem>(AllItems.Values))
        {
            if (FI.Obj == null)
            {
                AllItems.Remove(FI.Obj);
                continue;
            }
            if (!FI.Active)
                continue;
            // T is the fraction of the ease that has passed, and a zero duration counts as
            // finished at once. For example, a 1 s fade from 1 to 0.1 started 0.25 s ago gives T
            // 0.25, and SmoothStep then sets alpha to about 0.86.
            float T = FI.Duration <= 0 ? 1f : (Time.time - FI.Timestamp) / FI.Duration;
            if (T < 1f)
            {
                SetAlpha(FI, Mathf.SmoothStep(FI.Initial, FI.Amount, T));
                continue;
            }
            FI.Active = false;
            // A target of exactly 0 hides both the renderer and its collider, so the object can no
            // longer be seen or hit.
            if (FI.Amount == 0)
            {
                SetAlpha(FI, 0);
                FI.R.enabled = false;
                FI.RendererDisabled = true;
                if (FI.Obj.GetComponent<Collider>() != null)
                    FI.Obj.GetComponent<Collider>().enabled = false;
            }
            else if (FI.Amount >= 0.98f)
            {
                // Targets of 0.98 and above count as fully restored: the original shaders and
                // colours go back and the record is removed, so the next fade captures fresh
                // originals.
                Material[] M = FI.R.materials;
                for (int j = 0; j < M.Length && j < FI.Shaders.Length; j++)
                {
                    M[j].shader = FI.Shaders[j];
                    M[j].SetColor(FI.AlphaColours[j], FI.InitialColours[j]);
                }
                AllItems.Remove(FI.Obj);
            }
            else
                SetAlpha(FI, FI.Amount);
        }
        if (Cancelling && AllItems.Count == 0)
        {
            Cancelling = false;
            Exceptions.Clear();
        }
    }
}
