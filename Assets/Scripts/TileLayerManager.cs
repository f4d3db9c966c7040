using UnityEngine;

// used to alter the rendering properties of a tile-layer (game object). 
// this is needed b/c we dynamically move tile layers in and out of scene when we update chunks,
// so this class manages that behavior.
public class TileLayerManager
{
	private Transform _tile_layer_transform;

    // the world tile prefabs are pre-chunked so as to prevent huge amount of blowup
    // staring at a map might generate hundred or thousands of tile gameobjects

	private int _chunk_count;

    // used to set the chunk layer-order and .. number

	private int _sort_layer;
    private int _sort_number;
    private bool _top_tile_layer;

	// chunk data
	private MeshRenderer[] _chunk_renderers = new MeshRenderer[16];

	public TileLayerManager(Transform tile_layer_transform, bool top_tile_layer = false)
	{
        _tile_layer_transform = tile_layer_transform;
        _top_tile_layer = top_tile_layer;
	}

    // ====================================================================================
    public void SetSortLayerAndNumber(int sort_layer, int sort_number)
    {
        _sort_layer = sort_layer;
        _sort_number = sort_number;
    }

    // ====================================================================================
    public void CommitSortLayerAndNumber()
    {
        // re-index our tile chunks if the amount of them is different (e.g., we've moved in/out)
        // OR if we're going to manipulate them thru a shader
        if (_tile_layer_transform.childCount != _chunk_count || _top_tile_layer)
        {
            // traverse all of our children (the chunks), apply shadow attributes

            int idx = 0;
            foreach (Transform child in _tile_layer_transform)
            {
                // NOTE child is a Transform object..convert it into a mesh renderer
                MeshRenderer child_mr = child.GetComponent<MeshRenderer>();
                _chunk_renderers[idx] = child_mr;

                if (_top_tile_layer)
                {
                     // Every top-layer chunk is assigned the shared top_tile_layer material.
                     _chunk_renderers[idx].material = PT2.light_eng.top_tile_layer;
                }

                idx++;

                // Prevent shadow processing for Map Tiles (m2/25/20)
                 if (child_mr.shadowCastingMode != UnityEngine.Rendering.ShadowCastingMode.Off)
                    {
                        child_mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;          //  we dont want shadows cast from the tiles
                        child_mr.receiveShadows = false;      // dont' want shadows TO BE cast on the tiles(?)
                        child_mr.useLightProbes = false;
                        child_mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                    }
            }

            // update our current chunk count
            _chunk_count = _tile_layer_transform.childCount;
        }


        // change the "order in layer" (enum value in the project settings) as well as the
        // sorting layer (int value) wrt RectTransforms on the Camera.
        for (int i=0; i < _chunk_count; i++)
        {
            _chunk_renderers[i].sortingLayerID = _sort_layer;
            _chunk_renderers[i].sortingOrder = _sort_number;
        }
    }
}
