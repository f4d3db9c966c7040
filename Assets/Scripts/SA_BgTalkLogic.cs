/*
 * Shows a background speech bubble through a DialoguerLogic as a script action. Initialize sets
 * the bubble's appearance, owner, text and voice, then fires it. Update waits for the dialoguer to
 * report is_finished, counts down the stay-open time, then closes the bubble and finishes.
 */
using UnityEngine;

public class SA_BgTalkLogic : MonoBehaviour, IScriptAction
{
	private bool _non_blocked_action;
	private ScriptActionStatus _sa_status;
	private float _timer;
	private DialoguerLogic _dialoguer;
	private Transform _owner;
	
	
	public void Initialize(DialoguerLogic dialoguer, string text, Transform owner, string profile, float time_to_stay_open, bool non_block, string csv_voice_class, float csv_voice_pitch)
	{
		_sa_status = ScriptActionStatus.NOT_FINISHED;
		_owner = owner;
		_non_blocked_action = non_block;


		// The countdown only starts after the dialoguer reports is_finished, so this is extra time
		// after the text completes, not the total time shown.
		_timer = time_to_stay_open;
		_dialoguer = dialoguer;
		_dialoguer.performing_bg_talk = true;
		_dialoguer.SetAppearance(profile);
		_dialoguer.SetOwnerAndPosition(owner, -1f, -1f);
		_dialoguer.SetAttributes(text, false, Color.white, Color.black, 0, 0, csv_voice_class, csv_voice_pitch);
		_dialoguer.text_bubble.SetAsFirstSibling(); // Set Bg_talk above most other elements.
		dialoguer.Fire();
	}



	
	#region ScriptAction Methods
	public ScriptActionStatus GetStatus() { return _sa_status; }
	public void ExecuteLastInstruction() { return; }
	public void RecycleMe() { this.gameObject.Recycle(); }
	public GameObject Get_SA_GameObject() { return this.gameObject; }
	public IScriptActionMoveable Get_SA_Subject() { return null; }
	#endregion
	
	
	
	
	/// <summary>
	/// Runs once per rendered frame, so the stay-open time uses frame time; a time of 0 or less
	/// closes the bubble on the first frame after is_finished.
	/// </summary>
	private void Update()
	{
		if (_sa_status == ScriptActionStatus.FINISHED)
		{
			return;
		}
		
		if (_dialoguer.is_finished)
		{
			_timer -= Time.deltaTime;
			if (_timer <= 0)
			{
				_dialoguer.Exit();
				_sa_status = ScriptActionStatus.FINISHED;
				// The director is alerted only when non_block is true.
				if (_non_blocked_action)
					PT2.director.AlertNonBlockingActionFinished();
			}
		}
	}


}
