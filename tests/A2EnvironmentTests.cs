using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class A2EnvironmentTests {
    static int Triangles(GameObject G) {
        return G.GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.triangles.Length / 3);
    }

    // A2.12: an ASCII FBX (6.1 layout: the mesh inside its Model) becomes a GameObject with the mesh's faces.
    [Fact]
    public void AsciiFbxBecomesAMeshObject() {
        Engine.Fresh();
        string fbx = string.Join("\n", new[] {
            "; FBX 6.1.0 project file",
            "FBXHeaderExtension:  {",
            "\tFBXVersion: 6100",
            "}",
            "Objects:  {",
            "\tModel: \"Model::Box\", \"Mesh\" {",
            "\t\tVertices: 0,0,0,1,0,0,1,1,0,0,1,0",
            "\t\tPolygonVertexIndex: 0,1,-3,0,2,-4",
            "\t\tProperties60:  {",
            "\t\t\tProperty: \"Lcl Scaling\", \"Lcl Scaling\", \"A+\",1,1,1",
            "\t\t}",
            "\t}",
            "}",
            "Connections:  {",
            "\tConnect: \"OO\", \"Model::Box\", \"Model::Scene\"",
            "}",
        });
        GameObject G = FBXCreator.CreateFromText(fbx);
        Assert.NotNull(G);
        Mesh M = G.GetComponentsInChildren<MeshFilter>().Single().sharedMesh;
        Assert.Equal(4, M.vertexCount);
        Assert.Equal(2, M.triangles.Length / 3);
    }

    // A2.13: OBJ text becomes one GameObject holding its objects' triangles, single-face objects as anchors.
    [Fact]
    public void ObjTextBecomesMeshes() {
        Engine.Fresh();
        // Object A: two triangles; "Tip" has a single face, so it is an anchor (a marker child), not geometry.
        string obj = "o A\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvn 0 0 1\nf 1//1 2//1 3//1\nf 1//1 3//1 4//1\n" +
                     "o Tip\nv 0 0 2\nv 1 0 2\nv 0 1 2\nf 5//1 6//1 7//1\no B\nv 0 0 1\nv 1 0 1\nv 1 1 1\nf 8//1 9//1 10//1\n";
        GameObject G = OBJCreator.CreateFromText(obj, "Model");
        Assert.NotNull(G);
        Assert.Equal(3, Triangles(G));
        Assert.Contains(G.GetComponentsInChildren<Transform>(), t => t.name.Contains("Tip"));
    }

    // A2.14: an ASCII PLY becomes a mesh with its vertices and faces.
    [Fact]
    public void AsciiPlyBecomesAMesh() {
        Engine.Fresh();
        string ply = "ply\nformat ascii 1.0\nelement vertex 4\nproperty float x\nproperty float y\nproperty float z\nelement face 2\nproperty list uchar int vertex_indices\nend_header\n" +
                     "0 0 0\n1 0 0\n1 1 0\n0 1 0\n3 0 1 2\n3 0 2 3\n";
        GameObject G = PLYImport.ImportPLYFile(ply);
        Assert.NotNull(G);
        Assert.Equal(2, Triangles(G));
        Assert.Equal(4, G.GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.vertexCount));
    }

    // A2.15: an SVG floor plan becomes one vertex-coloured mesh (polygons triangulated) plus TextMesh labels.
    [Fact]
    public void SvgPlanBecomesAColouredMeshWithLabels() {
        Engine.Fresh();
        string svg = "<svg><polygon points=\"0,0 40,0 40,20 0,20\" fill=\"#ff0000\"/>" +
                     "<polygon points=\"50,0 60,0 60,10 55,5 50,10\" fill=\"#0000ff\"/>" +
                     "<text x=\"5\" y=\"5\" font-size=\"3\" fill=\"#000000\">Pump Room</text></svg>";
        var G = new GameObject("Floor 1");
        Assert.True(new SVGMesh().FromText(G, svg));
        Mesh M = G.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(9, M.vertexCount);
        Assert.Equal(2 + 3, M.triangles.Length / 3);
        Assert.Equal(Color.red, M.colors[0]);
        Assert.Equal(Color.blue, M.colors[8]);
        Assert.Equal("Pump Room", G.GetComponentInChildren<TextMesh>().text);
    }
}
