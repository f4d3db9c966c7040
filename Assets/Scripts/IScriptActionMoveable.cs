using UnityEngine;

/// <summary>
/// A character a cutscene script can move and animate (the player, NPCs, cohorts).
/// </summary>
public interface IScriptActionMoveable
{
    void SA_Animate(string anim_string, float anim_speed);
    void SA_SetFacing(FACING_BEHAVIOR facing);
    Transform SA_GetTransform();
    void SA_SubmitToDirectorControl(bool submitting);
    void SA_SetSpeed(bool change_x, bool change_y, float vx, float vy);
    void SA_Move(Vector3 displacement);
    Vector3 SA_GetSpeed();
    bool SA_Query(ScriptActionQuery query);
}

public enum ScriptActionQuery
{
    IS_ON_GROUND
}

public enum FACING_BEHAVIOR
{
    NONE,       // keep the current facing
    AUTO,       // face the way the character moves
    FACE_LEFT,
    FACE_RIGHT
}
