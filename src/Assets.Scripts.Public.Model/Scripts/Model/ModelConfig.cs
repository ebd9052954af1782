/*
 * Reads the text of the file at ModelName when the component starts, builds a model from it with
 * FBXCreator or OBJCreator, and parents the model under this object with AssetMaterial applied. It
 * then scales the model so its longest bounds side is 10 units and centers it on the world origin.
 * ChangeColor needs Start to have run first.
 */
using UnityEngine;

public class ModelConfig : MonoBehaviour
{

  
    public string ModelName = "";
  
    public Material AssetMaterial;
    GameObject G;
    void Start()
    {
        LoadM();
        
        
    }
    public void ChangeColor()
    {
        MeshRenderer R = G.GetComponent<MeshRenderer>();

        R.material.SetColor("_Paint",new Color(255, 255, 255, 255));

    }
    public void OnGUI()
    {


    }

    private void LoadM()
    {
        System.IO.StreamReader Reader = System.IO.File.OpenText(ModelName);
        string W = Reader.ReadToEnd();


        Reader.Close();

        // Case-insensitive substring test, so any path containing ".fbx" takes this branch and all
        // others are parsed as OBJ text.
        if (ModelName.ToLower().IndexOf(".fbx") != -1)
        {
            G = FBXCreator.CreateFromText(W);
            foreach (MeshRenderer M in G.GetComponentsInChildren<MeshRenderer>())
            {
                M.material = AssetMaterial;
            }
            G.GetComponent<Renderer>().material = AssetMaterial;
            G.transform.parent = this.gameObject.transform;
            G.transform.localPosition = Vector3.zero;

            // Mesh colliders are added only for FBX models, one per child renderer, sharing that
            // child's mesh.
            foreach (MeshRenderer R in G.GetComponentsInChildren<MeshRenderer>())
            {
                MeshFilter F = R.gameObject.GetComponent<MeshFilter>();


                R.gameObject.AddComponent<MeshCollider>().sharedMesh = F.sharedMesh;
            }
        } else
        {
            G = OBJCreator.CreateFromText(W, "ModelSample");
            G.GetComponent<Renderer>().material = AssetMaterial;
            G.transform.parent = this.gameObject.transform;
            G.transform.localPosition = Vector3.zero;
        }

        float Scale = 1;




        // Picks the largest world bounds extent; a size of (2, 4, 1) gives M1 = 4 and Scale = 2.5.
        float M1 = G.GetComponent<Renderer>().bounds.size.x;
        if (G.GetComponent<Renderer>().bounds.size.y > M1)
        {
            M1 = G.GetComponent<Renderer>().bounds.size.y;
        }
        if (G.GetComponent<Renderer>().bounds.size.z > M1)
        {
            M1 = G.GetComponent<Renderer>().bounds.size.z;
        }

        Scale = (10.0f / M1);
        G.transform.localScale = new Vector3(Scale, Scale, Scale);
        G.transform.rotation = Quaternion.identity;
        MeshRenderer R2 = G.GetComponent<MeshRenderer>();


        R2.material.SetColor("_Paint", new Color(0.5f, 0.5f, 0.5f, 1));
        foreach (MeshRenderer Mesh in G.GetComponentsInChildren<MeshRenderer>())
        {
            Mesh.material.SetColor("_Paint", new Color(0.5f, 0.5f, 0.5f, 1));
        }

        // These bounds are read after scaling, so subtracting their center moves the scaled
        // model's center to the world origin.
        Bounds B = R2.bounds;




        G.transform.position = G.transform.position - B.center;
    }

}
