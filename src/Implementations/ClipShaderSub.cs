/*
 * Serializable pair holding a conventional shader and its clip counterpart.
 */
using UnityEngine;

[System.Serializable]
public class ClipShaderSub {
    public Shader Conventional;
    public Shader Clip;
}
