/*
 * Runs a script action with no moveable subject that only waits: either a fixed number of seconds,
 * or until the director's camera-move percentage reaches a threshold. Update calls the chosen wait
 * method until it finishes and clears StateFn.
 */
using UnityEngine;

public class SA_SystemLogic : MonoBehaviour, IScriptAction
{
	private ScriptActionStatus _sa_status;
	private bool _non_blocked_action;
	private System.Action StateFn;
	
	// Misc. variables
	private float _wait_timer;




	
	// Specifically used for no-moveable scrip actions:
	public void InitializeWaitTimer(bool non_block, float time_to_wait, bool is_hacky_autocam)
	{
		if (is_hacky_autocam)
		{
			StateFn = _WaitTimerAutoCamFn;
		}
		else
		{
			StateFn = _WaitTimerFn; 
		}
		_non_blocked_action = non_block;
		_sa_status = ScriptActionStatus.NOT_FINISHED;
		// Holds seconds in the plain mode, but a threshold compared with CheckMoveCamPercentage in
		// the autocam mode.
		_wait_timer = time_to_wait;
	}
	

	
	
	
	#region ScriptAction Methods
	public ScriptActionStatus GetStatus() { return _sa_status; }
	public void ExecuteLastInstruction() { return; }
	public void RecycleMe() { this.gameObject.Recycle(); }
	public GameObject Get_SA_GameObject() { return this.gameObject; }
	public IScriptActionMoveable Get_SA_Subject() { return null; }
	#endregion
	
	
	
	private void Update()
	{
		// StateFn is null before initialization and after finishing, so nothing runs at those
		// times.
		if (StateFn != null)
		{
			StateFn();
		}
	}
	
	
	
	
	private void _WaitTimerFn()
	{
		_wait_timer -= Time.deltaTime;
		if (_wait_timer <= 0f)
		{
			_sa_status = ScriptActionStatus.FINISHED;
			StateFn = null;
			if (_non_blocked_action) { PT2.director.AlertNonBlockingActionFinished(); }
		}
	}
	
	
	
	private void _WaitTimerAutoCamFn()
	{
		float percent_done = PT2.director.CheckMoveCamPercentage();
		if (percent_done >= _wait_timer)
		{
			_sa_status = ScriptActionStatus.FINISHED;
			StateFn = null;
			// This mode calls ForceAutoClose and never calls AlertNonBlockingActionFinished,
			// whatever non_block was.
			PT2.director.ForceAutoClose();
		}
	}
	

	
	
}
