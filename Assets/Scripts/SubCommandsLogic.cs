using UnityEngine;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// The small list of actions (equip, eat, split, wear, discard) that opens beside the item grid's
/// cursor on a confirm press. Confirming a line hands it to the item grid's FromSubCommands_*
/// action for the selected cell.
/// </summary>
public class SubCommandsLogic : MonoBehaviour
{
	public TextMeshPro _text;
	public Transform _transform;

	enum SUB_COMMAND { EQUIP, EAT, SPLIT, WEAR_BAT, WEAR_ARMOR, DISCARD }

	List<SUB_COMMAND> _commands = new List<SUB_COMMAND>();
	int _cursor_index;
	bool _is_active;

	void Awake()
	{
		_transform = transform;
		if (_text == null)
		{
			_text = GetComponentInChildren<TextMeshPro>();
		}
		if (_text == null)
		{
			_text = gameObject.AddComponent<TextMeshPro>();
		}
		_Show( false );
	}

	public bool IsActive()
	{
		return _is_active;
	}

	/// <summary>
	/// The grid passes every confirm press here. With the list open it runs the selected line;
	/// otherwise it opens the list for the item under the grid cursor. Which lines it has depends
	/// on the item: bats and armour are worn, other tools equipped; consumables can be equipped,
	/// eaten if they have an effect, split if they stack, and discarded. Empty cells and status
	/// entries have none.
	/// </summary>
	public void HandleConfirmPress( Vector3 cursor_position, ItemGridLogic.ItemOrToolDef item_def, int cursor_index )
	{
		if (_is_active)
		{
			_RunSelectedCommand();
			return;
		}

		_commands.Clear();
		if (item_def.item_name != null && item_def.commands != null)
		{
			int item_id = (DB.ITEM_DEFS == null) ? -1 : System.Array.IndexOf( DB.ITEM_DEFS, item_def );
			if (item_def.classification == ItemGridLogic.ITEM_CLASS.TOOL)
			{
				if (item_id >= 6 && item_id <= 9) { _commands.Add( SUB_COMMAND.WEAR_BAT ); }
				else if (item_id >= 10 && item_id <= 13) { _commands.Add( SUB_COMMAND.WEAR_ARMOR ); }
				else { _commands.Add( SUB_COMMAND.EQUIP ); }
			}
			else if (item_def.classification == ItemGridLogic.ITEM_CLASS.ITEM)
			{
				_commands.Add( SUB_COMMAND.EQUIP );
				if (item_def.Get_EFFECTs() != null) { _commands.Add( SUB_COMMAND.EAT ); }
				if (item_def.hold_limit > 1) { _commands.Add( SUB_COMMAND.SPLIT ); }
				_commands.Add( SUB_COMMAND.DISCARD );
			}
		}

		if (_commands.Count == 0)
		{
			PT2.sound_g.PlayGlobalCommonSfx( 123, 1f, 1f, 2 );
			return;
		}

		PT2.sound_g.PlayGlobalCommonSfx( 122, 1f, 1f, 2 );
		_cursor_index = 0;
		_transform.position = new Vector3( cursor_position.x + 1.0f, cursor_position.y, cursor_position.z );
		_Show( true );
		_RenderText();
	}

	public void MoveCursor( DIRECTION dir )
	{
		if (dir == DIRECTION.UP)
		{
			_cursor_index = (_cursor_index + _commands.Count - 1) % _commands.Count;
		}
		else if (dir == DIRECTION.DOWN)
		{
			_cursor_index = (_cursor_index + 1) % _commands.Count;
		}
		else
		{
			return;
		}
		PT2.sound_g.PlayGlobalCommonSfx( 124, 1f, 1f, 2 );
		_RenderText();
	}

	/// <summary>
	/// The list closes before the action runs, since the action rebuilds the grid.
	/// </summary>
	void _RunSelectedCommand()
	{
		SUB_COMMAND command = _commands[_cursor_index];
		Dismiss();
		ItemGridLogic item_grid = PT2.menu.item_grid;
		switch (command)
		{
			case SUB_COMMAND.EQUIP: item_grid.FromSubCommands_Equip(); break;
			case SUB_COMMAND.EAT: item_grid.FromSubCommands_EatInMenu(); break;
			case SUB_COMMAND.SPLIT: item_grid.FromSubCommands_Split(); break;
			case SUB_COMMAND.WEAR_BAT: item_grid.FromSubCommands_WearBat(); break;
			case SUB_COMMAND.WEAR_ARMOR: item_grid.FromSubCommands_WearArmor(); break;
			case SUB_COMMAND.DISCARD: item_grid.FromSubCommands_Discard(); break;
		}
	}

	public void HandleCancelPress()
	{
		PT2.sound_g.PlayGlobalCommonSfx( 123, 1f, 1f, 2 );
		Dismiss();
	}

	public void Dismiss()
	{
		_Show( false );
	}

	void _Show( bool show )
	{
		_is_active = show;
		_text.enabled = show;
		if (!show)
		{
			_text.text = string.Empty;
		}
	}

	void _RenderText()
	{
		System.Text.StringBuilder lines = new System.Text.StringBuilder();
		lines.Append( DB.LANG_subcommand_prefix );
		for (int i = 0; i < _commands.Count; i++)
		{
			lines.Append( i == _cursor_index ? "> " : "  " );
			lines.Append( _CommandLabel( _commands[i] ) );
			if (i < _commands.Count - 1)
			{
				lines.Append( '\n' );
			}
		}
		_text.text = lines.ToString();
	}

	/// <summary>
	/// Labels come from the translation sheet ("__SUBCMD_equip" and so on), in English when the
	/// sheet lacks them.
	/// </summary>
	string _CommandLabel( SUB_COMMAND command )
	{
		string key, english;
		switch (command)
		{
			case SUB_COMMAND.EAT: key = "__SUBCMD_eat"; english = "Eat"; break;
			case SUB_COMMAND.SPLIT: key = "__SUBCMD_split"; english = "Split"; break;
			case SUB_COMMAND.WEAR_BAT:
			case SUB_COMMAND.WEAR_ARMOR: key = "__SUBCMD_wear"; english = "Wear"; break;
			case SUB_COMMAND.DISCARD: key = "__SUBCMD_discard"; english = "Discard"; break;
			default: key = "__SUBCMD_equip"; english = "Equip"; break;
		}
		string label;
		return DB.TRANSLATE_map.TryGetValue( key, out label ) ? label : english;
	}
}
