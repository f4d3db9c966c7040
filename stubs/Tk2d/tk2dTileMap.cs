// Stand-in for 2D Toolkit's tile map component (tk2dTileMap): a width x height grid per layer
// holding a tile index (-1 = empty) and tk2dTileFlags per cell. Tiles set with SetTile and
// SetTileFlags can be read back with GetTile and GetTileFlags.
using UnityEngine;

public class tk2dTileMap : MonoBehaviour
{
	public class Layer
	{
		internal int[] tiles;
		internal tk2dTileFlags[] flags;
	}

	public int width = 512;
	public int height = 512;
	public int numLayers = 6;

	private Layer[] _layers;

	public Layer[] Layers
	{
		get
		{
			if (_layers == null)
			{
				_layers = new Layer[numLayers];
				for (int i = 0; i < numLayers; i++) _layers[i] = new Layer();
			}
			return _layers;
		}
	}

	public void SetTile(int x, int y, int layer, int tile)
	{
		Layer l = _Cells(x, y, layer);
		if (l == null) return;
		l.tiles[y * width + x] = tile;
	}

	public int GetTile(int x, int y, int layer)
	{
		Layer l = _Cells(x, y, layer);
		return l == null ? -1 : l.tiles[y * width + x];
	}

	public void SetTileFlags(int x, int y, int layer, tk2dTileFlags flags)
	{
		Layer l = _Cells(x, y, layer);
		if (l == null) return;
		l.flags[y * width + x] = flags;
	}

	public tk2dTileFlags GetTileFlags(int x, int y, int layer)
	{
		Layer l = _Cells(x, y, layer);
		return l == null ? tk2dTileFlags.None : l.flags[y * width + x];
	}

	/// <summary>The plug-in makes the render meshes here; this stand-in draws nothing, and the
	/// tiles are already stored.</summary>
	public void Build(bool force)
	{
	}

	// The layer's cells, made empty on first use; null when x, y or layer is outside the map.
	private Layer _Cells(int x, int y, int layer)
	{
		if (layer < 0 || layer >= Layers.Length || x < 0 || x >= width || y < 0 || y >= height) return null;
		Layer l = Layers[layer];
		if (l.tiles == null || l.tiles.Length != width * height)
		{
			l.tiles = new int[width * height];
			l.flags = new tk2dTileFlags[width * height];
			for (int i = 0; i < l.tiles.Length; i++) l.tiles[i] = -1;
		}
		return l;
	}
}
