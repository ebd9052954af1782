/*
 * Latches VariableName between two values by polling every frame. While unset, it waits for the
 * set condition and writes SetValue; then it waits for the reset condition and writes ResetValue.
 * If both conditions hold at once, it flips every frame.
 */
using UnityEngine;

public class SetResetResponse : MonoBehaviour
{
    public string VariableName;
    public string SetValue = "";
    public string ResetValue = "";
    public string OnSetVariable = "";
    public string OnSetValue = "";
    public string OnResetVariable = "";
    public string OnResetValue = "";
    private bool IsSet;

    void Update()
    {
        if (IsSet == true)
        {
            if (InteractionSystem.GetValue(OnResetVariable) == OnResetValue)
            {
                // Set Operation
                InteractionSystem.SetValue(VariableName, ResetValue);
                IsSet = false;
            }
        }
        else
        {
            if (InteractionSystem.GetValue(OnSetVariable) == OnSetValue)
            {
                // Set Operation
                InteractionSystem.SetValue(VariableName, SetValue);
                IsSet = true;

            }
        }
    }
}
