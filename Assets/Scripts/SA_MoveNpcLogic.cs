/*
 * Moves an IScriptActionMoveable under script control in one of three modes: a timed walk along x,
 * one or more eased jumps, or a gravity fall until grounded. Each Initialize method calls
 * SA_SubmitToDirectorControl(true), sets up positions and timing, and stores a state method in
 * StateFn. FixedUpdate advances _wait_time and calls that method each physics tick. The state
 * methods turn a target position into a velocity and pass velocity × deltaTime to SA_Move. On
 * finishing, each mode releases control, sets a final speed, can broadcast to pending blocking
 * actions, and alerts the director when non-blocking.
 */
using UnityEngine;

public class SA_MoveNpcLogic : MonoBehaviour, IScriptAction
{
	private ScriptActionStatus _sa_status;
	private bool _non_blocked_action;
		
	private IScriptActionMoveable _sa_moveable;
	private Transform _sa_moveable_transform;
	
	// State Functions
	private System.Action StateFn;
		
	// Misc. variables	
	private Vector3 _velocity;
	private Vector2 _starting_position;	
	private Vector2 _ending_position;
		
	private bool _sync_with_animate;
	private int _num_jumps;
	
	// Misc. floats
	private float _wait_time;
	/// <summary>
	/// Duration in seconds of one walk or of one jump.
	/// </summary>
	private float _time_to_take;
	/// <summary>
	/// Holds the gravity in ground mode, but the previous tick's y velocity in jump mode.
	/// </summary>
	private float _misc_float_1;
	private float _initial_delay_time;
	
	
	
	
	public ScriptActionStatus GetStatus() { return _sa_status; }
	public void ExecuteLastInstruction() { return; }
	
	
	
	
	#region ScriptAction Global Functions
	public void RecycleMe() { this.gameObject.Recycle(); }
	public GameObject Get_SA_GameObject() { return this.gameObject; }
	public IScriptActionMoveable Get_SA_Subject() { return _sa_moveable; }
	#endregion
	
	
	
	


	
	#region SimpleWalk Methods
	
	public void Initialize_SimpleWalk(bool non_block, IScriptActionMoveable sa_moveable, float destination_x, float move_x_speed, float time_to_take, bool sync_with_sa_animate)
	{
		_wait_time = 0f;
		_sync_with_animate = sync_with_sa_animate;
		
		_non_blocked_action = non_block;
		_sa_status = ScriptActionStatus.NOT_FINISHED;
		
		_sa_moveable = sa_moveable;
		_sa_moveable_transform = _sa_moveable.SA_GetTransform();
		_sa_moveable.SA_SubmitToDirectorControl(true);
		
		_ending_position.x = destination_x;
		_starting_position.x = _sa_moveable_transform.position.x;
		
		// If we're time-based
		if (time_to_take >= 0f)
		{
			// A time of 0 or more is used as given; a negative time means the duration is derived
			// from move_x_speed.
			_time_to_take = time_to_take;
		}
		else
		{
			// Example: start x 10, destination 40 and speed 15 give 30 / 15 = 2 seconds.
			float moving_distance = Mathf.Abs(_ending_position.x - _starting_position.x);
			_time_to_take = moving_distance / move_x_speed;	
		}
		
		// Velocity
		_velocity.y = -6;
		
		// The fixed y velocity of -6 set above goes into every SimpleWalk move.
		StateFn = _STATE_SimpleWalk;
	}
	
	#endregion
	
	
	
	
	
	
	#region JumpNpc Methods
	
	public void Initialize_JumpNpc(bool non_block, IScriptActionMoveable sa_moveable, float destination_x, float apex_of_jump_y, float relative_rise_in_y, float move_x_speed, float time_to_take, int num_jumps, bool sync_with_sa_animate, float initial_delay = 0f)
	{
		_wait_time = 0f;
		_sync_with_animate = sync_with_sa_animate;
		
		_non_blocked_action = non_block;
		_sa_status = ScriptActionStatus.NOT_FINISHED;
		
		_sa_moveable = sa_moveable;
		_sa_moveable_transform = _sa_moveable.SA_GetTransform();
		_sa_moveable.SA_SubmitToDirectorControl(true);
		
		// The whole start position is kept, because jumps use both x and y.
		_starting_position = _sa_moveable_transform.position;
		
		_ending_position.x = destination_x;
		// _ending_position.y is the peak of the arc, not the landing point: a nonzero
		// relative_rise_in_y is added to the start y, otherwise apex_of_jump_y is flipped to 127 -
		// y.
		if (relative_rise_in_y != 0f)
		{
			_ending_position.y = _starting_position.y + relative_rise_in_y; 
		}
		else
		{
			_ending_position.y = (127.5f - apex_of_jump_y) - 0.5f;			
		}
		
		// If we're time-based
		if (time_to_take >= 0f)
		{
			_time_to_take = time_to_take;
		}
		else
		{
			float moving_distance = Mathf.Abs(_ending_position.x - _starting_position.x);
			_time_to_take = moving_distance / move_x_speed;	
		}
		
		// A count of 0 or 1 gives a single jump, because the count is decremented before it is
		// tested.
		_num_jumps = num_jumps;
		
		if (initial_delay > 0)
		{
			_initial_delay_time = initial_delay;
			StateFn = _STATE_InitialDelayJump;
		}
		else
		{
			StateFn = _STATE_JumpNpc;	
		}
	}
	
	#endregion
	
	
	
	
	
	
	#region GroundNpc Status Applying Methods
	
	public void Initialize_GroundNpc(bool non_block, IScriptActionMoveable sa_moveable, float gravity, float terminal_vy, bool sync_with_sa_animate)
	{
		_wait_time = 0f;
		
		_non_blocked_action = non_block;
		_sa_status = ScriptActionStatus.NOT_FINISHED;
		_sync_with_animate = sync_with_sa_animate;
		
		_sa_moveable = sa_moveable;
		_sa_moveable_transform = _sa_moveable.SA_GetTransform();
		_sa_moveable.SA_SubmitToDirectorControl(true);
		
		_velocity = _sa_moveable.SA_GetSpeed();
		// Upward speed is dropped, so the fall starts from zero or from a downward y speed.
		if (_velocity.y > 0) { _velocity.y = 0; }
		
		_misc_float_1 = gravity;

		StateFn = _STATE_GroundNpc;
	}
	
	#endregion
	









	#region State Actions
	
	private void _STATE_GroundNpc()
	{
		// Gravity is added to the y speed every tick while the x speed is halved, for example 8,
		// 4, 2, 1.
		_velocity.y += _misc_float_1 * Time.deltaTime;
		
		// This'll slowly slow down drag...
		_velocity.x *= 0.5f;
		
		// Apply the speed
		_sa_moveable.SA_Move(_velocity * Time.deltaTime);

		// Once we're on the ground, it's over
		if (_sa_moveable.SA_Query(ScriptActionQuery.IS_ON_GROUND))
		{
			// Ground is tested after the move, so the last tick's movement is applied before the
			// action finishes.
			_sa_status = ScriptActionStatus.FINISHED;
			if (_sync_with_animate) { PT2.director.BroadcastToPendingBlockingActions(_sa_moveable); }
			_sa_moveable.SA_SubmitToDirectorControl(false);
			_sa_moveable.SA_SetSpeed(true,true , 0f, 0f);
			
			if (_non_blocked_action) { PT2.director.AlertNonBlockingActionFinished(); }
		}
	}
	
	
	
	
	
	private void _STATE_InitialDelayJump()
	{
		// Once the delay has passed, _wait_time is reset so the first jump's percent starts at 0.
		if (_wait_time > _initial_delay_time)
		{
			_wait_time = 0f;
			StateFn = _STATE_JumpNpc;
		}
	}
	
	
	private void _STATE_JumpNpc()
	{
		float percent = _wait_time / _time_to_take;
		
		// x eases across the whole jump; percent can pass 1 on the last tick, and Mathf.Lerp
		// clamps that.
		float targetedX = Mathf.Lerp(_starting_position.x, _ending_position.x, GL.EQ_EaseInOutQuad(percent, 0f, 1f, 1f));
		float xDelta = targetedX - _sa_moveable_transform.position.x;
		// The velocity is chosen so that velocity × deltaTime equals the gap to the target point.
		_velocity.x = xDelta / Time.deltaTime;

		float targetedY;
		// y rises over the first half toward the peak and falls over the second back to the start
		// y; for example, percent 0.75 is remapped to 0.5 of the descent.
		if (percent <= 0.5f)
		{
			percent *= 2f;
			targetedY = Mathf.Lerp(_starting_position.y, _ending_position.y, GL.EQ_EaseOutQuad(percent, 0f, 1f, 1f));
		}
		else
		{
			percent = (percent - 0.5f) * 2f;
			targetedY = Mathf.Lerp(_ending_position.y, this._starting_position.y, GL.EQ_EaseInQuad(percent, 0f, 1f, 1f));
		}
		
		float yDelta = targetedY - _sa_moveable_transform.position.y;
		_velocity.y = yDelta / Time.deltaTime;
		
		// Apply the speed
		_sa_moveable.SA_Move(_velocity * Time.deltaTime);
		
		// Jump jump jump
		if (_wait_time >= _time_to_take)
		{
			_num_jumps -= 1;
			
			if (_num_jumps > 0)
			{
				_wait_time = 0f;
				// Later jumps restart from the current x toward the same destination x, and the
				// start y stays as it was.
				_starting_position.x = _sa_moveable_transform.position.x;
				return;
			}
			
			_sa_status = ScriptActionStatus.FINISHED;
			if (_sync_with_animate) { PT2.director.BroadcastToPendingBlockingActions(_sa_moveable); }
			_sa_moveable.SA_SubmitToDirectorControl(false);
			// _misc_float_1 still holds the previous tick's y velocity here, because it is only
			// updated after this block.
			_sa_moveable.SA_SetSpeed(false, true, 0f, _misc_float_1);
			
			if (_non_blocked_action) { PT2.director.AlertNonBlockingActionFinished(); }
		}
		
		_misc_float_1 = _velocity.y;
	}
	
	
	
	
	private void _STATE_SimpleWalk()
	{
		float percent = _wait_time / _time_to_take;
		
		// Mathf.Lerp clamps percent, so once the time is up the target stays at the destination.
		float targetedX = Mathf.Lerp(_starting_position.x, _ending_position.x, percent);
		float xDelta = targetedX - _sa_moveable_transform.position.x;
		_velocity.x = xDelta / Time.deltaTime;
				
		// Apply the speed
		_sa_moveable.SA_Move(_velocity * Time.deltaTime);
		
		// Finish the action
		if (_wait_time >= _time_to_take)
		{
			_sa_status = ScriptActionStatus.FINISHED;
			if (_sync_with_animate) { PT2.director.BroadcastToPendingBlockingActions(_sa_moveable); }
			_sa_moveable.SA_SetSpeed(true, false, 0f, 0f);
			_sa_moveable.SA_SubmitToDirectorControl(false);
			
			// x is snapped to the destination to remove any leftover gap; y and z are kept.
			_sa_moveable_transform.position = new Vector3(_ending_position.x, _sa_moveable_transform.position.y, _sa_moveable_transform.position.z);
			
			// End the action
			if (_non_blocked_action) { PT2.director.AlertNonBlockingActionFinished(); }
		}
	}
	
	
	
	#endregion
	
	
	#region Hacky

	// "Finishes" the action by terminating all the animations.
	public void HaltWalkAnimation()
	{
		// Ends a running walk from outside, with the same steps as SimpleWalk's finish but without
		// snapping x.
		_sa_status = ScriptActionStatus.FINISHED;
		if (_sync_with_animate) { PT2.director.BroadcastToPendingBlockingActions(_sa_moveable); }
		_sa_moveable.SA_SetSpeed(true, false, 0f, 0f);
		_sa_moveable.SA_SubmitToDirectorControl(false);
		
		// End the action
		if (_non_blocked_action) { PT2.director.AlertNonBlockingActionFinished(); }
	}
	
	#endregion
	
	
	private void FixedUpdate()
	{
		// Counted before the status check, so it also times the initial delay and keeps growing
		// after FINISHED.
		_wait_time += Time.deltaTime;
		if (_sa_status == ScriptActionStatus.FINISHED)
		{
			return;
		}


		StateFn();
	}

}
