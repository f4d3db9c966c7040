// Prefabs for the item jobs (inventory, cooking, fishing, money), built in code from the game's own classes: the "fish"
// level object (FishLogic, with its graphic and mouth). Art stays blank: sprites are the stand-in's placeholders.
using UnityEngine;
using static Prefabs;

public static class ItemPrefabs
{
	public static void Register()
	{
		Resources.RegisterPrefab("Prefabs/Fish", Fish);
	}

	// A fish: a body the lure's line reels in, its animated sprite, and the mouth that bites the lure.
	static GameObject Fish()
	{
		GameObject go = Obj("Fish", null, typeof(Rigidbody2D), typeof(BoxCollider2D));
		Obj("Graphic", go.transform, typeof(SpriteRenderer), typeof(Animator));
		FishLogic fish = go.AddComponent<FishLogic>();
		fish._mouth_transform = Obj("Mouth", go.transform).transform;
		return go;
	}
}
