/*
 * Swaps an object's box collider for a mesh collider built from its MeshFilter mesh while tagging
 * is registered with Escapable; escaping swaps back and unregisters.
 */
using UnityEngine;

public class ARTagger : MonoBehaviour,EscapableAction
{

    GameObject ActiveObject;

    public void Escaped()
    {
        Destroy(ActiveObject.GetComponent<MeshCollider>());
        ActiveObject.AddComponent<BoxCollider>();

        Escapable.RemoveEscapable(this);
    }

    public void TagObject(GameObject Act)
    {
        ActiveObject = Act;
        // Destroy takes effect at frame end, so both colliders briefly coexist.
        Destroy(ActiveObject.GetComponent<BoxCollider>());
        MeshCollider MC = ActiveObject.AddComponent<MeshCollider>();
        MC.sharedMesh = ActiveObject.GetComponent<MeshFilter>().sharedMesh;

        Escapable.AddEscapable(this, true);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
