/*
 * Shows an imported model for inspection, with texture, tint and screenshot controls. Each Load*
 * method opens a file browser and stores an action code. OnGUI draws that browser and sends the
 * chosen file to the matching loader. LoadM imports an FBX, OBJ or zip archive, normalises the
 * model's scale and placement, and then applies any textures it found. The texture loaders write
 * into every MeshRenderer's material. Update keeps the paint colour in sync with the colour
 * picker, runs a three-frame screenshot sequence that hides the UI, and cycles the background
 * colour.
 */
using UnityEngine;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using UnityEngine.UI;


public class ModelPreviewTD : MonoBehaviour
{


    public string ModelName = "";
    public string DiffuseName = "";
    public string SurfaceName = "";

    public string NormalMapName = "";
    public ColorPicker CP;

    private Color LastCol = Color.white;
    public Material AssetMaterial;
    public Material AssetMaterialBump;
    public Slider AnimSlider;
    bool Browsing = false;
    FileBrowser FB;

    /// <summary>
    /// Records which loader OnGUI should call: 0 for model, 1 for diffuse, 2 for surface, 3 for
    /// normal map.
    /// </summary>
    int Action = 0;

    GameObject G;
    Laminator AnimationControl;
    public GameObject UserInterface;

    /// <summary>
    /// Together with ResetShot, this spreads a screenshot over three frames. The UI is hidden on
    /// the key press, captured the next frame, and restored the frame after that.
    /// </summary>
    bool PendingShot = false;
    bool ResetShot = false;

    void Start()
    {
        Camera.main.backgroundColor = new Color(1, 1, 1);
        CP.CurrentColor = Color.white;

        LoadModel();
        Action = 0;
    }


    public void ChangeColor()
    {
        MeshRenderer R = G.GetComponent<MeshRenderer>();

        R.material.SetColor("_Paint", CP.CurrentColor);

    }


    /// <summary>
    /// Only prepares the browser. The model is loaded when OnGUI reports a chosen file.
    /// </summary>
    public void LoadModel()
    {
        Browsing = true;
        Debug.Log("Trying To Display UI");

        FB = new FileBrowser();
        FB.extensions.Add(".fbx");
        FB.extensions.Add(".obj");


        FB.extensions.Add(".zip");
        Action = 0;


    }
    public void LoadDiffuse()
    {
        Browsing = true;


        FB = new FileBrowser();
        FB.extensions.Add(".png");
        Action = 1;

    }
    public void LoadSurface()
    {
        Browsing = true;


        FB = new FileBrowser();
        FB.extensions.Add(".png");

        Action = 2;

    }

    public void LoadNormalMap()
    {
        Browsing = true;


        FB = new FileBrowser();
        FB.extensions.Add(".png");

        Action = 3;

    }
    public void ReloadTextures()
    {
        if (SurfaceName != "")
        {
            LoadS();
        }
        if (DiffuseName != "")
        {
            LoadD();
        }
        if (NormalMapName != "")
        {
            LoadN();
        }
    }
    /// <summary>
    /// FB.draw returns true once the browser has finished. A null outputFile means the user
    /// cancelled and no loader runs.
    /// </summary>
    public void OnGUI()
    {
        if (Browsing)
        {
            if (FB.draw())
            {
                if (FB.outputFile == null)
                {
                    Debug.Log("Cancel hit");
                    Browsing = false;
                    return;
                }
                Debug.Log("Ouput File = \"" + FB.outputFile + "\"");

                string F = FB.outputFile.ToString();
                if (Action == 0)
                {
                    ModelName = F;
                    LoadM();

                }
                if (Action == 1)
                {
                    DiffuseName = F;


                    LoadD();

                }
                if (Action == 2)
                {


                    SurfaceName = F;
                    LoadS();
                }
                if (Action == 3)
                {

                    NormalMapName = F;
                    LoadN();
                }
                Browsing = false;
            }
        }
    }

    /// <summary>
    /// Maps a 0-100 slider value onto Perc. For example, 25 becomes 0.25.
    /// </summary>
    public void AnimationPosChanged(float A)
    {

        if (AnimationControl != null)
        {
            AnimationControl.Perc = A / 100.0f;

        }
    }


    /// <summary>
    /// Clears the diffuse and surface names so textures from the previous model are not reapplied.
    /// The normal map name is kept.
    /// </summary>
    private void LoadM()
    {
        DiffuseName = "";
        SurfaceName = "";
        AnimationControl = null;



        AnimSlider.gameObject.SetActive(false);

        if (G != null)
        {
            GameObject.Destroy(G);
        }
        Debug.Log("Loading Object from 3D Model File...");

        string[] TempFiles = null;
        // Archives are extracted into a folder under local application data. While scanning the
        // extracted files, a path containing obj or fbx becomes the model, with the last match
        // winning, and 0_diffuse or 0_surface paths become textures.
        if (Path.GetExtension(ModelName).Contains("zip"))
        {
            string LocalAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            string FolderPath = LocalAppData + Path.DirectorySeparatorChar + "IxvolixTemp";



            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }
            ZipConstants.DefaultCodePage = 0;
            FastZip F = new FastZip();
            F.ExtractZip(ModelName, FolderPath, "");

            TempFiles = Directory.GetFiles(FolderPath);

            foreach (string S in TempFiles)
            {
                if (S.ToLower().Contains("obj") || S.ToLower().Contains("fbx"))
                {
                    ModelName = S;
                }
                if (S.ToLower().Contains("0_diffuse"))
                {
                    DiffuseName = S;
                }
                if (S.ToLower().Contains("0_surface"))
                {
                    SurfaceName = S;
                }
            }

        }
        if (!FBXImporter.IsBinary(ModelName))
        {
            System.IO.StreamReader FBoxReader = System.IO.File.OpenText(ModelName);
            string FBXText = FBoxReader.ReadToEnd();


            FBoxReader.Close();

            // Text input whose first character is ';' goes to the FBX text parser. Any other text
            // is treated as OBJ.
            if (FBXText[0] == ';')
            {
                //Is an FBX file
                G = FBXCreator.CreateFromText(FBXText);



            }
            else
            {
                G = OBJCreator.CreateFromText(FBXText, "ModelSample");

            }
        }
        else
        {
            G = FBXCreator.CreateFromBinaryFile(ModelName);

        }
        if (G == null)
        {
            return;
        }

        ModelInternalBehaviours MIE = new ModelInternalBehaviours(null);

        MIE.Apply(G);



        // Animations are frozen so that only the slider's Perc drives them.
        foreach (Laminator L in G.GetComponentsInChildren<Laminator>())
        {
            L.Speed = 0;
            L.Loop = false;
        }
        Renderer[] MRs = G.GetComponentsInChildren<Renderer>();
        foreach (Renderer MR in MRs)
        {
            MR.material = AssetMaterial;
        }
        G.transform.parent = transform.gameObject.transform;

        G.transform.localPosition = Vector3.zero;
        G.transform.localScale = Vector3.one;
        G.transform.localRotation = Quaternion.identity;
        float Scale = 1;

        Laminator TestLamAnimator = G.GetComponentInChildren<Laminator>();

        if (TestLamAnimator != null)
        {
            AnimSlider.gameObject.SetActive(true);

            AnimationControl = TestLamAnimator;

        }


        Bounds B = scriptperspective.GetAssetBounds(G);
        float M1 = B.size.x;
        if (B.size.y > M1)
        {
            M1 = B.size.y;
        }
        if (B.size.z > M1)
        {
            M1 = B.size.z;
        }
        // Scales the model so its largest bounds side becomes 10 units. A largest side of 2.5
        // gives scale 4.
        Scale = (10.0f / M1);
        G.transform.localScale = new Vector3(Scale, Scale, Scale);
        G.transform.rotation = Quaternion.Euler(0, 180, 0);

        Debug.Log("Model Size: " + M1 + " ( " + B.size + " ) - Display Scale: " + Scale);

        foreach (Renderer MR in MRs)
        {
            MR.material.SetColor("_Paint", new Color(0, 1, 0, 1));
        }


        // Offsets the model by its scaled, rotated bounds centre so that centre lands at the world
        // origin.
        G.transform.position = Vector3.zero - (G.transform.rotation * (B.center * Scale));


        if (DiffuseName != "")
        {
            LoadD();
        }
        if (SurfaceName != "")
        {
            LoadS();
        }
        // Only the top-level extracted files are deleted.
        if (TempFiles != null)
        {
            foreach (string S in TempFiles)
            {
                System.IO.File.Delete(S);
            }
        }
    }


    /// <summary>
    /// Reads the whole file into memory. LoadImage replaces the 2x2 placeholder with the decoded
    /// image's size.
    /// </summary>
    private void LoadD()
    {
        long Length = 1024;
        Length = new System.IO.FileInfo(DiffuseName).Length;
        byte[] T = new byte[Length];


        System.IO.FileStream R = System.IO.File.OpenRead(DiffuseName);

        R.Read(T, 0, (int)Length);
        R.Close();
        Texture2D NT = new Texture2D(2, 2);
        ImageConversion.LoadImage(NT, T);



        NT.wrapMode = TextureWrapMode.Repeat;




        foreach (MeshRenderer MeshR in G.GetComponentsInChildren<MeshRenderer>())
        {
            // Accessing .material gives each renderer its own material instance.
            MeshR.material.SetTexture("_MainTex", NT);
            AdvancedLOD.UpdateBaseMaterial("_MainTex", MeshR);
        }
    }

    private void LoadS()
    {
        long Length = 1024;
        Length = new System.IO.FileInfo(SurfaceName).Length;
        byte[] T = new byte[Length];


        System.IO.FileStream R = System.IO.File.OpenRead(SurfaceName);

        R.Read(T, 0, (int)Length);
        R.Close();
        Texture2D NT = new Texture2D(2, 2);
        ImageConversion.LoadImage(NT, T);



        NT.wrapMode = TextureWrapMode.Repeat;


        foreach (MeshRenderer MeshR in G.GetComponentsInChildren<MeshRenderer>())
        {
            MeshR.material.SetTexture("_Surfacing", NT);
            AdvancedLOD.UpdateBaseMaterial("_Surfacing", MeshR);
        }


    }

    private void LoadN()
    {
        long Length = 1024;
        Length = new System.IO.FileInfo(NormalMapName).Length;
        byte[] T = new byte[Length];


        System.IO.FileStream R = System.IO.File.OpenRead(NormalMapName);

        R.Read(T, 0, (int)Length);
        R.Close();
        Texture2D NT = new Texture2D(2, 2);
        ImageConversion.LoadImage(NT, T);



        NT.wrapMode = TextureWrapMode.Repeat;


        foreach (MeshRenderer MeshR in G.GetComponentsInChildren<MeshRenderer>())
        {
            // The normal map needs the bump material's shader, so it is swapped in only when the
            // current shader differs.
            if (MeshR.material.shader != AssetMaterialBump.shader)
            {
                MeshR.material.shader = AssetMaterialBump.shader;
            }
            MeshR.material.SetTexture("_Normals", NT);
            AdvancedLOD.UpdateBaseMaterial("_Normals", MeshR);
        }


    }

    // Update is called once per frame
    void Update()
    {
        // Each renderer's paint colour is reapplied only when the picker's colour changes.
        if (CP.CurrentColor != LastCol)
        {
            LastCol = CP.CurrentColor;
            if (G != null)
            {
                Renderer[] MR = G.GetComponentsInChildren<Renderer>();
                foreach (Renderer R in MR)
                {
                    R.material.SetColor("_Paint", LastCol);
                }
            }
        }

        if (ResetShot)
        {
            UserInterface.SetActive(true);

            CP.gameObject.SetActive(true);
            ResetShot = false;
        }


        if (PendingShot)
        {

            // The screenshot is saved next to the project's data folder and named after the model
            // file, replacing any existing file. It is captured at twice the screen resolution.
            string FolderPath = System.IO.Path.GetDirectoryName(Application.dataPath);

            Debug.Log("Directory for " + ModelName + " is " + FolderPath);


            string SaveFile = FolderPath + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(ModelName) + ".png";

            Debug.Log("Capturing Screenshot: " + SaveFile);

            if (File.Exists(SaveFile))
            {
                File.Delete(SaveFile);
            }


            ScreenCapture.CaptureScreenshot(SaveFile, 2);


            PendingShot = false;
            ResetShot = true;

        }

        if (Input.GetKeyDown(KeyCode.P))
        {


            CP.gameObject.SetActive(false);
            UserInterface.SetActive(false);
            PendingShot = true;


        }
        if (Input.GetKeyDown(KeyCode.C))
        {
            Color[] Colours = new Color[] { new Color(0.3f, 0, 0.3f), new Color(0, 0, 0), new Color(1, 1, 1), new Color(0.5f, 0.5f, 0.5f), new Color(0.75f, 0.25f, 0.25f) };
            // Index 0 is the starting value, so the first press shows black, and the index wraps
            // after five colours.
            cindx += 1;
            if (cindx >= Colours.Length)
            {
                cindx = 0;
            }
            Camera.main.backgroundColor = Colours[cindx];

        }

    }
    int cindx = 0;
}
