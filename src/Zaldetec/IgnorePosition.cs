/*
 * An empty marker component; FollowAsset adds it to the asset being followed.
 */
using UnityEngine;

public class IgnorePosition : MonoBehaviour
{
    
}
