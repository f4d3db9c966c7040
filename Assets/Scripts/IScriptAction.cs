using UnityEngine;

/// <summary>
/// A step of a cutscene script run by DirectorLogic (the SA_* components). The director polls
/// GetStatus each frame and recycles the action once it is done.
/// </summary>
public interface IScriptAction
{
    ScriptActionStatus GetStatus();
    void ExecuteLastInstruction();
    void RecycleMe();
    IScriptActionMoveable Get_SA_Subject();
    GameObject Get_SA_GameObject();
}

public enum ScriptActionStatus
{
    NOT_FINISHED,
    LAST_ACTION,    // one instruction left; the director calls ExecuteLastInstruction
    FINISHED
}
