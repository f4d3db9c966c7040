/*
 * Shows up to three stacked text notices that slide in from the right, each with a background
 * color chosen by message type. Nodes are reused round-robin: _curr_msg_index picks the slot for
 * the next message and _old_msg_index the slot to dismiss next. A queue of show times expires the
 * oldest message after MSG_DURATION seconds. Each dismissal slides that node out and moves the
 * whole container up one row. When the queue empties, Update resets the layout and deactivates the
 * object; DisplayMessage reactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class DisplayMessagesLogic : MonoBehaviour
{
	public enum MSG_TYPE {
		SMALL_ITEM_GET,
		INVENTORY_FULL,
		GALE_MINUS_STATUS,
		GALE_PLUS_STATUS,
		USED_INVENTORY
	}

	private enum SUB_CMD_STATE
	{
		OFFLINE,
		AWAITING_SELECTION
	}

	private int MAX_MSG_NODES = 3;
	private float MSG_DURATION = 2f, 
		MSG_NODE_DY = 1.75f, 
		MSG_NODE_X_OFFSCREEN_POS = 25,
		MSG_NODE_X_ONSCREEN_POS = -21.5f,
		MSG_NODE_Y_POS_ANCHOR = 8;
	Transform _transform;
	Vector3 OFFSCREEN_POS;
	float _msg_node_y_offset;
	int
		_old_msg_index, 
		_curr_msg_index, 
		_msgs_dismissed;
	/// <summary>
	/// Holds the Time.time of each visible message in the order shown. Its Count is the number of
	/// messages currently on screen.
	/// </summary>
	Queue<float> _expiration_timers;


	public Transform first_msg_node;
	Transform[] _msg_transforms;
    public TMPro.TextMeshPro[] _msg_texts;
	SpriteRenderer[] _msg_bgs;


    SUB_CMD_STATE _curr_state;

    /// <summary>
    /// Clones the first node MAX_MSG_NODES - 1 times and parents the clones under this object so
    /// they move with the container.
    /// </summary>
    void Awake ()
	{
		_transform = transform;
        OFFSCREEN_POS = new Vector3( MSG_NODE_X_ONSCREEN_POS, 15, 0 );
        _msg_node_y_offset = 0;
		_old_msg_index = 0;
		_curr_msg_index = 0;
		_wait_time = 0.50f;
		_msg_transforms = new Transform[MAX_MSG_NODES];
		_msg_texts = new TMPro.TextMeshPro[MAX_MSG_NODES];
		_msg_bgs = new SpriteRenderer[MAX_MSG_NODES];

		_msg_transforms[0] = first_msg_node;
		_msg_texts[0] = first_msg_node.GetComponentInChildren<TMPro.TextMeshPro>();
		_msg_bgs[0] = first_msg_node.GetComponentInChildren<SpriteRenderer>();

		_msg_transforms[0].localPosition = OFFSCREEN_POS;

		for( int i=1; i<MAX_MSG_NODES; i++ ) {
			_msg_transforms[i] = Instantiate( first_msg_node, first_msg_node.position, Quaternion.identity );
            _msg_transforms[i].parent = _transform;

            _msg_texts[i] = _msg_transforms[i].GetComponentInChildren<TMPro.TextMeshPro>();
			_msg_bgs[i] = _msg_transforms[i].GetComponentInChildren<SpriteRenderer>();
		}
		_expiration_timers = new Queue<float>(MAX_MSG_NODES + 1);
	}

	public void DisplayMessage( string message, MSG_TYPE msg_type ) {
		Color new_bg_color;
		if( msg_type == MSG_TYPE.SMALL_ITEM_GET ) {
			new_bg_color = GL.C_HexToColor( "006cff", 255 );
		} else if( msg_type == MSG_TYPE.INVENTORY_FULL ) {
			new_bg_color = GL.C_HexToColor( "ff9400", 255 );
		} else if( msg_type == MSG_TYPE.USED_INVENTORY ) {
			new_bg_color = GL.C_HexToColor( "ff9400", 255 );
		} else if( msg_type == MSG_TYPE.GALE_MINUS_STATUS ) {
			new_bg_color = GL.C_HexToColor( "d8002c", 255 );
		} else {
			new_bg_color = GL.C_HexToColor( "00bf2c", 255 );
		}

        if (!gameObject.activeInHierarchy) {
            this.gameObject.SetActive(true);
        }

		// When all nodes are in use, the oldest is dismissed first. Both indices have then wrapped
		// to the same slot, so the slot about to be reused is the one being dismissed.
		if( _expiration_timers.Count >= MAX_MSG_NODES ) {
			_DismissMessage();
		}

		_expiration_timers.Enqueue( Time.time );

		_msg_transforms[_curr_msg_index].localPosition = new Vector3( MSG_NODE_X_OFFSCREEN_POS, MSG_NODE_Y_POS_ANCHOR + _msg_node_y_offset, 0 );
		_msg_texts[_curr_msg_index].text = message;
		_SetBoxSize();

		new_bg_color.a = 0.65f;
		_msg_bgs[_curr_msg_index].color = new_bg_color;

		LeanTween.cancel( _msg_transforms[_curr_msg_index].gameObject );
        Vector3 goal_pos = new Vector3(MSG_NODE_X_ONSCREEN_POS, MSG_NODE_Y_POS_ANCHOR + _msg_node_y_offset, 0);
        LeanTween.moveLocal( _msg_transforms[_curr_msg_index].gameObject,
			goal_pos, 0.25f ).setUseEstimatedTime( true ).setEase( LeanTweenType.easeOutQuad );
		
		// Each new message is placed one row lower; dismissals raise the container by the same
		// step, so the rows left on screen keep their places.
		_msg_node_y_offset -= MSG_NODE_DY;
		_curr_msg_index++;
		if( _curr_msg_index >= MAX_MSG_NODES ) {
			_curr_msg_index = 0;
		}
	}

	void _SetBoxSize() {
        // The mesh is rebuilt first so the preferred sizes reflect the new text; the background is
        // then padded by 1.6 horizontally and 0.33 vertically.
        _msg_texts[_curr_msg_index].ForceMeshUpdate();
        float preferred_width = _msg_texts[_curr_msg_index].preferredWidth + 1.6f;
        float preferred_height = _msg_texts[_curr_msg_index].preferredHeight + 0.33f;
        _msg_bgs[_curr_msg_index].size = new Vector2( preferred_width, preferred_height );
	}
	
	void _DismissMessage() {
		_msgs_dismissed++;
		_expiration_timers.Dequeue();
		LeanTween.cancel( gameObject );
		float goalY = _msgs_dismissed * MSG_NODE_DY;
        LeanTween.moveLocal( gameObject, new Vector3( 0, goalY, 10 ), 0.25f).setUseEstimatedTime( true ).setEase( LeanTweenType.easeInQuad );
        LeanTween.moveLocal(_msg_transforms[_old_msg_index].gameObject, OFFSCREEN_POS, 0.25f).setUseEstimatedTime(true).setEase(LeanTweenType.easeInQuad);

        _old_msg_index++;
		if( _old_msg_index >= MAX_MSG_NODES ) {
			_old_msg_index = 0;
		}
	}

	float _wait_time;
	/// <summary>
	/// Polls every 0.25 s and checks only the oldest message, so at most one message is dismissed
	/// per poll.
	/// </summary>
	void Update() {
		_wait_time += Time.deltaTime;
		if( _wait_time < 0.25f ) {
			return;
		}
		_wait_time = 0;

		if( _expiration_timers.Count == 0 ) {
			LeanTween.cancel( gameObject );
			_transform.localPosition = new Vector3( 0, 0, 10 );
			_msg_node_y_offset = 0;
			_msgs_dismissed = 0;
            this.gameObject.SetActive(false);
			return;
		}

		bool duration_done = ( Time.time - _expiration_timers.Peek() > MSG_DURATION );
		if ( duration_done ){
			_DismissMessage();
		}
	}
}
