using System;
using UnityEngine;

/// <summary>
/// A Dialogue is a HOC that triggers a dialogue manager to start.
/// </summary>
[System.Serializable]
public class Dialogue : SequencedState
{

    /// <summary>
    /// Activate this HOC and the dialogue manager
    /// </summary>
    /// <param name="_bActivateChildren"></param>
    public override void activate(bool _bActivateChildren = true)
    {
        base.activate(_bActivateChildren);
        SceneSingleton<DialogueManager>.Instance.setCurrentDialogue(this);
    }

    /// <summary>
    /// update the HOC
    /// </summary>
    public override void update()
    {
        base.update();
    }

}
