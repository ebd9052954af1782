using UnityEngine;

// Marks a model that came out of an asset bundle rather than from an OBJ/FBX file.
public class FromBundle : MonoBehaviour
{
}
