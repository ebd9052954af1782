/*
 * Declares a script step type that adds nothing to ScriptStep.
 */
using UnityEngine;

public class SubScriptStep : ScriptStep
{
    public SubScriptStep():base()
	{

	}
}
