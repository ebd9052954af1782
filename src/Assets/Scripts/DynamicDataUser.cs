using UnityEngine;

// Marks an object (a panel, a value field) as showing live values from the server.
public class DynamicDataUser : MonoBehaviour
{
}
