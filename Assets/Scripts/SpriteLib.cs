using UnityEngine;

/// <summary>
/// The sprite tables the code indexes by number (item graphic ids, puzzle and HUD sprite
/// numbers, tile numbers...), plus the one save circle every level shares. A table the scene
/// leaves empty is filled with blank sprites, as many as the highest index the game uses.
/// </summary>
public class SpriteLib : MonoBehaviour
{
	// Table sizes: one past the highest index used, rounded up for ids read from the data sheets.
	const int NUM_PUZZLE_SPRITES = 256;
	const int NUM_HUD_SPRITES = 128;
	const int NUM_ITEM_SPRITES = 512;
	const int NUM_P1_TILES = 512;
	const int NUM_LIFTABLE_SPRITES = 128;
	const int NUM_PROJECTILE_SPRITES = 64;
	const int NUM_DOOR_SPRITES = 64;
	const int NUM_CUSTOM_PARTICLES = 64;
	const int NUM_CARCASS_SPRITES = 128;

	public Sprite[] puzzle_sprites;
	public Sprite[] hud_sprites;
	public Sprite[] all_item_sprites;
	public Sprite[] p1_tiles;
	public Sprite[] liftable_sprites;
	public Sprite[] projectile_sprites;
	public Sprite[] door_sprites;
	public Sprite[] custom_particles;
	public Sprite[] carcass_sprites;

	public SaveCircleLogic save_circle;

	// The blank sprites all share one small texture.
	Texture2D _blank_texture;

	void Awake()
	{
		puzzle_sprites = _FillTable( puzzle_sprites, NUM_PUZZLE_SPRITES, "puzzle" );
		hud_sprites = _FillTable( hud_sprites, NUM_HUD_SPRITES, "hud" );
		all_item_sprites = _FillTable( all_item_sprites, NUM_ITEM_SPRITES, "item" );
		p1_tiles = _FillTable( p1_tiles, NUM_P1_TILES, "p1_tile" );
		liftable_sprites = _FillTable( liftable_sprites, NUM_LIFTABLE_SPRITES, "liftable" );
		projectile_sprites = _FillTable( projectile_sprites, NUM_PROJECTILE_SPRITES, "projectile" );
		door_sprites = _FillTable( door_sprites, NUM_DOOR_SPRITES, "door" );
		custom_particles = _FillTable( custom_particles, NUM_CUSTOM_PARTICLES, "particle" );
		carcass_sprites = _FillTable( carcass_sprites, NUM_CARCASS_SPRITES, "carcass" );

		if (save_circle == null)
		{
			save_circle = GetComponentInChildren<SaveCircleLogic>();
		}
	}

	/// <summary>
	/// Grows the table to the needed size and puts a blank sprite, named after the table and
	/// index, in every empty slot.
	/// </summary>
	Sprite[] _FillTable( Sprite[] table, int size, string table_name )
	{
		if (table == null || table.Length < size)
		{
			Sprite[] bigger = new Sprite[size];
			if (table != null)
			{
				System.Array.Copy( table, bigger, table.Length );
			}
			table = bigger;
		}
		if (_blank_texture == null)
		{
			_blank_texture = new Texture2D( 16, 16 );
		}
		for (int i = 0; i < table.Length; i++)
		{
			if (table[i] == null)
			{
				table[i] = Sprite.Create( _blank_texture, new Rect( 0f, 0f, 16f, 16f ), new Vector2( 0.5f, 0.5f ), 16f );
				table[i].name = table_name + "_" + i;
			}
		}
		return table;
	}
}
