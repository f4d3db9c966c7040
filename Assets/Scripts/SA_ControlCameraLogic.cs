/*
 * Moves or retargets the game camera as a script action, through PT2.camera_control.
 * Initialize_MoveToPoint switches the camera to FOCUS_POINT and tweens its transform from the
 * current position to a converted destination over a set time. Initialize_FollowNpc hands the
 * camera a target in FOLLOW_NPC mode and finishes after 0.1 seconds. FixedUpdate advances one
 * shared elapsed-time counter and runs the chosen state method until the action is FINISHED.
 */
using UnityEngine;

public class SA_ControlCameraLogic : MonoBehaviour, IScriptAction
{
    private ScriptActionStatus _sa_status;
    private Vector3 _start_pos;
    private Vector3 _end_pos;
    private float _wait_time;
    private float _time_to_take;
    private int _tween_type;
    private bool _non_blocked_action;

    // State Functions
    private System.Action StateFn;




    #region Init
    public void Initialize_MoveToPoint(float x_destination, float y_destination, float time_to_take, int tween_type = 1, bool non_blocking_action = false)
    {
        _sa_status = ScriptActionStatus.NOT_FINISHED;
        _start_pos = PT2.camera_control._transform.position;
        // The y argument becomes 127 - y, written as 127.5 - y - 0.5; for example, y 27 gives 100.
        // z keeps the camera's current depth.
        _end_pos = new Vector3(x_destination, (127.5f - y_destination) - 0.5f, _start_pos.z);
        _time_to_take = time_to_take;
        _wait_time = 0f;
        _tween_type = tween_type;
        _non_blocked_action = non_blocking_action;

        StateFn = _STATE_FocusPoint;
        PT2.camera_control.ChangeCameraBehavior(CameraLogic.CAMERA_BEHAVIOR.FOCUS_POINT);
    }   
    public float PercentDone()
    { 
        // _wait_time keeps growing after the move finishes, so this value can go above 1.
        return Mathf.Abs(_wait_time / _time_to_take);        
    }
    


    public void Initialize_FollowNpc(Transform npc_to_follow, bool non_blocking_action = false)
    {
        _sa_status = ScriptActionStatus.NOT_FINISHED;
        _non_blocked_action = non_blocking_action;
        _wait_time = 0f;

        StateFn = _STATE_WaitThenFinished;
        PT2.camera_control.ChangeCameraBehavior(CameraLogic.CAMERA_BEHAVIOR.FOLLOW_NPC, npc_to_follow);
    }
    

    public ScriptActionStatus GetStatus() { return _sa_status; }
    public void ExecuteLastInstruction() { return; }
    public void RecycleMe() { this.gameObject.Recycle(); }
    public GameObject Get_SA_GameObject() { return this.gameObject; }
    public IScriptActionMoveable Get_SA_Subject() { return null; }
    #endregion




    #region State Functions
    private void _STATE_FocusPoint()
    {
        // A time_to_take of 0 or less finishes on the first tick.
        if (_wait_time >= _time_to_take)
        {
            _sa_status = ScriptActionStatus.FINISHED;
            if (_non_blocked_action) { PT2.director.AlertNonBlockingActionFinished(); }

            // Otherwise the motion won't be smooth by the end...
            if (_tween_type != 3) { PT2.camera_control._transform.position = this._end_pos; }
        }
        else
        {
            // Types 1 and 2 use the named easing equations, type 3 the sine back-and-forth one,
            // and any other value goes linearly as elapsed over total; Vector3.Lerp clamps the
            // fraction to 0..1.
            float percent = 0;
            if (_tween_type == 1)
            {
                percent = GL.EQ_EaseOutQuad(_wait_time, 0f, 1f, _time_to_take);
            }
            else if (_tween_type == 2)
            {
                percent = GL.EQ_EaseInOutCirc(_wait_time, 0f, 1f, _time_to_take);
            }
            else if (_tween_type == 3)
			{
				percent = GL.EQ_SineBackAndForth(_wait_time, _time_to_take);
			}
            else
            {
                percent = _wait_time / _time_to_take;    
            }

            PT2.camera_control._transform.position = Vector3.Lerp(_start_pos, _end_pos, percent);            
        }
    }




    private void _STATE_WaitThenFinished()
    {
        // Counted from the _wait_time reset in Initialize_FollowNpc; the camera switch itself
        // already happened there.
        if (_wait_time > 0.1f)
        {
            _sa_status = ScriptActionStatus.FINISHED;
            if (_non_blocked_action) { PT2.director.AlertNonBlockingActionFinished(); }
        }
    }
    #endregion




    private void FixedUpdate()
    {
        // Incremented before the status check, so the first tick already has one step of elapsed
        // time, and counting goes on after FINISHED.
        _wait_time += Time.deltaTime;

        if (_sa_status == ScriptActionStatus.FINISHED)
        {
            return;
        }

        // Non-blocked actions need to broadcast their status.
        if (StateFn != null)
        {
            StateFn();
        }
    }



}
