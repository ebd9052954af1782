/*
 * Named component holding one serializable PointInfo with a position, normal and size, built from
 * defaults, explicit values or a GameObject's transform.
 */
using UnityEngine;

public class ConnectionPoint : MonoBehaviour
{
    public string Name;

    [System.Serializable]
    public class PointInfo
    {
        public Vector3 Position;
        public Vector3 Base;
        public Vector3 Normal;
        public Vector3 Size;

        public PointInfo()
        {
            Position = Vector3.zero;
            Normal = Vector3.up;
            Size = Vector3.one;
        }

        public PointInfo(Vector3 P,Vector3 N,Vector3 S)
        {
            Position = P;
            Normal = N;
            Size = S;
        }

        /// <summary>
        /// Takes local position and scale but the world-space up vector; Base is left at zero by
        /// every constructor.
        /// </summary>
        public PointInfo(GameObject G)
        {
            Position = G.transform.localPosition;
            Normal = G.transform.up;
            Size = G.transform.localScale;
        }
    }
    public PointInfo Detail;
}
