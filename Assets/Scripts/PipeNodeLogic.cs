using UnityEngine;

/// <summary>
/// One node of a level's pipe network. Nodes are linked up, down, left and right by id (through
/// pipes_array). The player enters at an entrance node (pressing up, or the A button), is carried
/// from node to node, steering at junctions, and comes out where a pipe ends.
/// </summary>
public class PipeNodeLogic : MonoBehaviour
{
	public enum PIPE_TYPE
	{
		NONE,
		ENTRANCE_UP,	// entered by pressing up in front of it
		ENTRANCE_A,		// entered with the A (interact) button
		JUNCTION,		// a bend or crossing inside the network
		EXIT,			// the player is let out here
	}

	/// <summary>
	/// The level's nodes by id; cleared when a level closes.
	/// </summary>
	public static PipeNodeLogic[] pipes_array = new PipeNodeLogic[128];

	// Travel speed inside the pipes, in tiles per second.
	const float TRAVEL_SPEED = 12f;

	PIPE_TYPE _type;
	string _forward;
	string _gales_sort;
	int _U, _D, _L, _R;
	bool _exitable_manually;
	float _barf_speed;

	Transform _transform;

	// The trip in progress, run by the entrance node.
	bool _traveling;
	Transform _traveler;
	PipeNodeLogic _target_node;
	DIRECTION _travel_dir;

	void Awake()
	{
		_transform = transform;
	}

	public void Initialize( PIPE_TYPE type, int id, string forward, string gales_sort, int U, int D, int L, int R, bool exitable_manually, float barf_speed )
	{
		_transform = transform;
		_type = type;
		_forward = forward;
		_gales_sort = gales_sort;
		_U = U; _D = D; _L = L; _R = R;
		_exitable_manually = exitable_manually;
		_barf_speed = barf_speed;
		_traveling = false;
		_traveler = null;

		// Entrances are found by the player's interact scan through their tag.
		if (type == PIPE_TYPE.ENTRANCE_UP || type == PIPE_TYPE.ENTRANCE_A)
		{
			gameObject.layer = GL.num_layer_INTERACTIVE;
			gameObject.tag = (type == PIPE_TYPE.ENTRANCE_UP) ? "pipe_UP" : "pipe_A";
			BoxCollider2D bc = GetComponent<BoxCollider2D>();
			if (bc == null)
			{
				bc = gameObject.AddComponent<BoxCollider2D>();
				bc.size = Vector2.one;
			}
			bc.isTrigger = true;
			bc.enabled = true;
		}
		else
		{
			gameObject.tag = GL.tag_untagged;
			BoxCollider2D bc = GetComponent<BoxCollider2D>();
			if (bc != null)
			{
				bc.enabled = false;
			}
		}
	}

	// Like a door, an entrance offers itself to the player's interacter while they stand in it.
	void OnTriggerEnter2D( Collider2D other )
	{
		if (other.gameObject.layer == GL.num_layer_INTERACTER)
		{
			PT2.gale_interacter.ScanForInteractSigns( GetComponent<BoxCollider2D>() );
		}
	}

	void OnTriggerExit2D( Collider2D other )
	{
		if (other.gameObject.layer == GL.num_layer_INTERACTER)
		{
			PT2.gale_interacter.ScanForInteractSigns( null );
		}
	}

	/// <summary>
	/// The player goes in: they are taken out of their own control and carried toward the
	/// forward neighbour (or the first linked one).
	/// </summary>
	public void EntranceInteract()
	{
		DIRECTION first_dir = _ParseDirection( _forward );
		if (_Neighbour( first_dir ) == null)
		{
			first_dir = _FirstLinkedDirection( DIRECTION.NONE );
		}
		if (first_dir == DIRECTION.NONE)
		{
			return;
		}

		_traveler = PT2.gale_script.GetTransform();
		PT2.gale_script.SendGaleCommand( GALE_CMD.OPEN_REMOTE_CONTROLS_NO_GRAV );
		GL.ResolveSpriteRenderOrder( PT2.gale_interacter.gale_sprite, _gales_sort );
		_traveler.position = new Vector3( _transform.position.x, _transform.position.y, _traveler.position.z );
		_travel_dir = first_dir;
		_target_node = _Neighbour( first_dir );
		_traveling = true;
		PT2.sound_g.PlayGlobalUncommonSfx( "pipe_enter", 1f, 1f, 1 );
	}

	void Update()
	{
		if (!_traveling)
		{
			return;
		}

		Vector3 goal = new Vector3( _target_node._transform.position.x, _target_node._transform.position.y, _traveler.position.z );
		_traveler.position = Vector3.MoveTowards( _traveler.position, goal, TRAVEL_SPEED * Time.deltaTime );
		if (_traveler.position != goal)
		{
			return;
		}

		// Arrived: steer by the held direction, else keep going, else take any other way on.
		PipeNodeLogic node = _target_node;
		DIRECTION held = _HeldDirection();
		DIRECTION back = _Opposite( _travel_dir );
		DIRECTION next_dir = DIRECTION.NONE;
		if (held != DIRECTION.NONE && held != back && node._Neighbour( held ) != null)
		{
			next_dir = held;
		}
		else if (node._Neighbour( _travel_dir ) != null)
		{
			next_dir = _travel_dir;
		}
		else
		{
			next_dir = node._FirstLinkedDirection( back );
		}

		// Pressing a way with no pipe at a node that allows it lets the player out there.
		bool manual_exit = node._exitable_manually && held != DIRECTION.NONE && node._Neighbour( held ) == null;
		if (node._type == PIPE_TYPE.EXIT || next_dir == DIRECTION.NONE || manual_exit)
		{
			_ExitAt( node, manual_exit ? held : _travel_dir );
			return;
		}

		_travel_dir = next_dir;
		_target_node = node._Neighbour( next_dir );
	}

	/// <summary>
	/// Hands control back; a node with a speed throws the player out the way they were going.
	/// </summary>
	void _ExitAt( PipeNodeLogic node, DIRECTION exit_dir )
	{
		_traveling = false;
		_traveler = null;
		PT2.sound_g.PlayGlobalUncommonSfx( "pipe_exit", 1f, 1f, 1 );
		if (exit_dir == DIRECTION.UP)
		{
			PT2.gale_script.SendGaleCommand( GALE_CMD.EXIT_REMOTE_CONTROLS_WITH_JUMP );
		}
		else
		{
			PT2.gale_script.SendGaleCommand( GALE_CMD.EXIT_REMOTE_CONTROLS );
		}
		if (node._barf_speed > 0f)
		{
			Vector2 barf = node._barf_speed * _DirectionVector( exit_dir );
			if (barf.x != 0f) { PT2.gale_script.SendGaleCommand( GALE_CMD.SET_GALE_VX, barf.x ); }
			if (barf.y != 0f) { PT2.gale_script.SendGaleCommand( GALE_CMD.SET_GALE_VY, barf.y ); }
		}
	}

	PipeNodeLogic _Neighbour( DIRECTION dir )
	{
		int id;
		switch (dir)
		{
			case DIRECTION.UP: id = _U; break;
			case DIRECTION.DOWN: id = _D; break;
			case DIRECTION.LEFT: id = _L; break;
			case DIRECTION.RIGHT: id = _R; break;
			default: return null;
		}
		if (id < 0 || id >= pipes_array.Length)
		{
			return null;
		}
		return pipes_array[id];
	}

	DIRECTION _FirstLinkedDirection( DIRECTION excluded )
	{
		DIRECTION[] order = { DIRECTION.UP, DIRECTION.RIGHT, DIRECTION.DOWN, DIRECTION.LEFT };
		foreach (DIRECTION dir in order)
		{
			if (dir != excluded && _Neighbour( dir ) != null)
			{
				return dir;
			}
		}
		return DIRECTION.NONE;
	}

	static DIRECTION _HeldDirection()
	{
		ControlAdapter control = PT2.director.control;
		if (control.DPAD_U_HELD || control.UP_DOWN_AXIS > 0.5f) { return DIRECTION.UP; }
		if (control.DPAD_D_HELD || control.UP_DOWN_AXIS < -0.5f) { return DIRECTION.DOWN; }
		if (control.DPAD_L_HELD || control.LEFT_RIGHT_AXIS < -0.5f) { return DIRECTION.LEFT; }
		if (control.DPAD_R_HELD || control.LEFT_RIGHT_AXIS > 0.5f) { return DIRECTION.RIGHT; }
		return DIRECTION.NONE;
	}

	static DIRECTION _ParseDirection( string dir_string )
	{
		switch (dir_string)
		{
			case "U": return DIRECTION.UP;
			case "D": return DIRECTION.DOWN;
			case "L": return DIRECTION.LEFT;
			case "R": return DIRECTION.RIGHT;
			default: return DIRECTION.NONE;
		}
	}

	static DIRECTION _Opposite( DIRECTION dir )
	{
		switch (dir)
		{
			case DIRECTION.UP: return DIRECTION.DOWN;
			case DIRECTION.DOWN: return DIRECTION.UP;
			case DIRECTION.LEFT: return DIRECTION.RIGHT;
			case DIRECTION.RIGHT: return DIRECTION.LEFT;
			default: return DIRECTION.NONE;
		}
	}

	static Vector2 _DirectionVector( DIRECTION dir )
	{
		switch (dir)
		{
			case DIRECTION.UP: return Vector2.up;
			case DIRECTION.DOWN: return -Vector2.up;
			case DIRECTION.LEFT: return -Vector2.right;
			case DIRECTION.RIGHT: return Vector2.right;
			default: return Vector2.zero;
		}
	}
}
