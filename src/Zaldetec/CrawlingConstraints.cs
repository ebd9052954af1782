/*
 * Holds per-object crawling settings: a relationship name, a tolerance, and a direction vector
 * that defaults to +Z.
 */
using UnityEngine;

public class CrawlingConstraints : MonoBehaviour
{
    public string Relationship = "";

    public float Tolerance = 0.01f;

    public Vector3 Vector = new Vector3(0, 0, 1);
}
