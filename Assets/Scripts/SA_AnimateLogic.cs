/*
 * Drives a scripted animation or facing change on one IScriptActionMoveable, as one step run by
 * PT2.director. Each Initialize method picks a mode by storing a state method in StateFn.
 * FixedUpdate calls that method each physics tick until the status is FINISHED. GetStatus compares
 * StateFn against those methods to tell which mode is active. The one-two-step mode plays a start
 * animation, finishes after about 0.1 seconds, and can leave an end animation for
 * ExecuteLastInstruction; the flip mode steps through timed facing changes.
 */
using UnityEngine;

public class SA_AnimateLogic : MonoBehaviour, IScriptAction
{
	private ScriptActionStatus _sa_status;
	private bool _non_blocked_action;
		
	private IScriptActionMoveable _sa_moveable;
	private Transform _sa_moveable_transform;
	
	// State Functions
	private System.Action StateFn;
	
	// Misc. variables
	private Vector3 _last_location;
	/// <summary>
	/// Flip mode only: the facing entries not yet applied, comma-separated as direction=seconds;
	/// null or empty once done.
	/// </summary>
	private string _instruction;
	private FACING_BEHAVIOR _facing_behavior;
	private string _start_animation;
	private float _anim_spd;
	private string _end_animation;
	/// <summary>
	/// Counts up from 0 in the one-two-step mode, but holds the seconds left on the current facing
	/// entry in flip mode.
	/// </summary>
	private float _wait_time;

	
	
	public ScriptActionStatus GetStatus()
	{
		// Before either Initialize method runs, StateFn is null, so neither branch matches and
		// NOT_FINISHED is returned.
		if (StateFn == _STATE_FlipAnimationSA)
		{
			return _sa_status;
		}
		// A blocking one-two-step action answers at once, whatever its timer says: FINISHED when
		// no end animation was given, otherwise LAST_ACTION so that ExecuteLastInstruction gets
		// its turn.
		if (StateFn == _STATE_OneTwoStepAnimation)
		{
			if (_non_blocked_action) { return _sa_status; } // You can't know when a non-blocked action is done.
			
			// Is there an end anim?
			return _end_animation == null ? ScriptActionStatus.FINISHED : ScriptActionStatus.LAST_ACTION;
		}
		
		return ScriptActionStatus.NOT_FINISHED;
	}
	
	
	
	
	public void ExecuteLastInstruction()
	{
		if (StateFn == _STATE_OneTwoStepAnimation)
		{
			// Is there an end anim?
			if (_end_animation == null) { return; }
			
			// The end animation is played with speed -1f rather than the stored _anim_spd.
			_sa_moveable.SA_Animate(_end_animation, -1f);
		}
	}
	
	
	
	
	#region ScriptAction Global Functions
	public void RecycleMe() { this.gameObject.Recycle(); }
	public GameObject Get_SA_GameObject() { return this.gameObject; }
	public IScriptActionMoveable Get_SA_Subject() { return _sa_moveable; }
	#endregion
	
	
	
	

	
	#region OneTwoStepAnimationSA
	
	public void Initialize_OneTwoStepAnimationSA(bool non_block, IScriptActionMoveable sa_moveable, string start_animation, string end_animation, FACING_BEHAVIOR facing_behavior, float anim_speed)
	{
		_non_blocked_action = non_block;
		_sa_status = ScriptActionStatus.NOT_FINISHED;
		
		_sa_moveable = sa_moveable;
		_sa_moveable_transform = _sa_moveable.SA_GetTransform();
		// Reference point for AUTO facing; it is never updated afterwards, so the later check
		// compares against the position at setup.
		_last_location = _sa_moveable_transform.position;
		
		_wait_time = 0f; // Checker for when we can whether to apply FACING_BEHAVIOR.AUTO.
		_start_animation = start_animation;
		_anim_spd = anim_speed;
		_end_animation = end_animation;
		
		// If this is a 1-part action, but was supplied with an end animation...
		if (non_block && _end_animation != null) { throw new System.Exception("Non-blocked OneTwoStep animations can only send 1 animation instruction!"); }
		
		// Fixed facings are applied now; AUTO is left to the state method, and any other value
		// leaves facing unchanged.
		_facing_behavior = facing_behavior;
		if (_facing_behavior == FACING_BEHAVIOR.FACE_LEFT)
		{
			_sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_LEFT);
		}
		else if (_facing_behavior == FACING_BEHAVIOR.FACE_RIGHT)
		{
			_sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_RIGHT);
		}
		
		_sa_moveable.SA_Animate(start_animation, anim_speed);
		
		StateFn = _STATE_OneTwoStepAnimation;
	}
	
	
	
	
	private void _STATE_OneTwoStepAnimation()
	{
		_wait_time += Time.deltaTime;
		
		// The start animation is requested again on every tick, not only at setup.
		_sa_moveable.SA_Animate(_start_animation, _anim_spd);
		
		// Example: with a 0.02 s tick, the code below first runs after roughly five ticks have
		// added up to 0.1 s.
		if (_wait_time < 0.1f) { return; }
		
		// Once FINISHED, FixedUpdate stops calling this method, so the AUTO facing check below
		// runs only on this one tick.
		_sa_status = ScriptActionStatus.FINISHED;
		if (_non_blocked_action) { PT2.director.AlertNonBlockingActionFinished(); } // I'm a non-blocked action, so I'm going to tell the director as soon as my first half finishes.
		
		// Check facing behavior and apply velocity->face-direction changes
		if (_facing_behavior == FACING_BEHAVIOR.AUTO)
		{
			// FACE_RIGHT
			if (_sa_moveable_transform.position.x > _last_location.x)
			{
				_sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_RIGHT);
			}
			// FACE_LEFT
			else if (_sa_moveable_transform.position.x < _last_location.x)
			{
				_sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_LEFT);
			}
		}
	}


	#endregion
	
	
	
	


	
	#region FlipAnimationSA
	
	public void Initialize_FlipAnimationSA(bool non_block, IScriptActionMoveable sa_moveable, string flip_instructions)
	{
		_non_blocked_action = non_block;
		_sa_status = ScriptActionStatus.NOT_FINISHED;
		
		_sa_moveable = sa_moveable;
		
		_instruction = flip_instructions;
		// A bare "left" or "right" flips at once and finishes; any other string of five characters
		// or fewer finishes without changing facing.
		if (_instruction.Length <= 5) // Length of "right=1" is 7; length of "right" is 5.
		{
			if (_instruction == "left")
			{
				_sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_LEFT);
			}
			else if (_instruction == "right")
			{
				_sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_RIGHT);
			}
			
			_instruction = null;
			_sa_status = ScriptActionStatus.FINISHED;
			if (_non_blocked_action) { PT2.director.AlertNonBlockingActionFinished(); }
		}
		else
		{
			// Longer strings start the timed sequence, and the first entry is applied right away.
			_ProcessNextFlipInstruction();
		}
		
		// Set even when the action is already FINISHED, so GetStatus still recognises the flip
		// mode.
		StateFn = _STATE_FlipAnimationSA;
	}
	
	
	
	
	private void _STATE_FlipAnimationSA()
	{		
		_wait_time -= Time.deltaTime;
		if (_wait_time <= 0f)
		{
			_ProcessNextFlipInstruction();
		}
	}




	private void _ProcessNextFlipInstruction()
	{
		// Example: "left=0.5,right=1" faces left, waits 0.5 s and keeps "right=1"; the next call
		// faces right, waits 1 s and keeps "", since Join gets zero entries; the call after that
		// splits "" into one empty entry and finishes.
		string[] bits = _instruction.Split(',');
		
		// We're finished no matter what...
		if (bits[0] == string.Empty || bits[0] == null)
		{
			_instruction   = null;
			_sa_status = ScriptActionStatus.FINISHED;
			if (_non_blocked_action) { PT2.director.AlertNonBlockingActionFinished(); }
			return;
		}

		// Only the name "left" is tested, so any other name faces right; bits0[1] has to parse as
		// a float.
		string[] bits0 = bits[0].Split('=');
		// left
		if (bits0[0] == "left")
		{
			_sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_LEFT);
		}
		// right
		else
		{
			_sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_RIGHT);
		}
		
		_wait_time = float.Parse(bits0[1]);

		_instruction = string.Join(",", bits, 1, bits.Length-1);		

	}
	
	

	
	#endregion
	
	
	
	
	private void FixedUpdate()
	{
		// Checked before StateFn, so a flip that finished inside Initialize never reaches its
		// state method.
		if (_sa_status == ScriptActionStatus.FINISHED)
		{
			return;
		}

		StateFn();
	}
	
}
