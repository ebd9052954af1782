/*
 * Script step that ends as soon as it begins, without calling base.Begin.
 */
using UnityEngine;

public class repeat : ScriptStep
{
    
    public override void Begin()
    {
        Finished();
    }
}
