using UnityEngine;

/// <summary>
/// Palette swap for a sprite. The palette texture holds one colour set per column (column 0 the
/// sprite's own colours) and one colour slot per row; the sprite is drawn with the column picked
/// by the palette index. color is the tint the palette material draws with, used instead of the
/// renderer's own colour.
/// </summary>
[DisallowMultipleComponent]
public class DPSpritePalette : MonoBehaviour
{
	public Texture2D palette;
	public int palette_index;

	SpriteRenderer _sprite;
	Color _color = Color.white;

	void Awake()
	{
		_sprite = GetComponent<SpriteRenderer>();
	}

	public Color color
	{
		get { return _color; }
		set
		{
			_color = value;
			if (_sprite == null)
			{
				_sprite = GetComponent<SpriteRenderer>();
			}
			if (_sprite != null)
			{
				_sprite.color = value;
			}
		}
	}

	/// <summary>
	/// Takes a new palette texture. reset_index puts the index back on the sprite's own colours
	/// (column 0) until SetPaletteIndex picks another.
	/// </summary>
	public void SetPalette( Texture2D new_palette, bool reset_index )
	{
		palette = new_palette;
		if (reset_index)
		{
			palette_index = 0;
		}
		else
		{
			SetPaletteIndex( palette_index );
		}
	}

	/// <summary>
	/// The index is kept within the palette's columns once a palette is set.
	/// </summary>
	public void SetPaletteIndex( int new_index )
	{
		palette_index = (palette == null) ? new_index : Mathf.Clamp( new_index, 0, Mathf.Max( 1, palette.width ) - 1 );
	}
}
