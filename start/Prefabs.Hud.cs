// Prefabs for the HUD, effects, sound and debug jobs, built in code from the game's own classes: the end credits
// (EndCreditsLogic with its title and four text columns, each holding a picture sprite) and the debug "tester"
// level object (TesterLogic). Art stays blank: sprites are the stand-in's placeholders.
using TMPro;
using UnityEngine;
using static Prefabs;

public static class HudPrefabs
{
	public static void Register()
	{
		Resources.RegisterPrefab("Prefabs/EndCredits", EndCredits);
		Resources.RegisterPrefab("Prefabs/Tester", Tester);
	}

	static GameObject EndCredits()
	{
		GameObject go = Obj("EndCredits", null);
		EndCreditsLogic credits = go.AddComponent<EndCreditsLogic>();
		credits.text_title = Text("Title", go.transform);
		credits.text1 = Column("Text1", go.transform);
		credits.text2 = Column("Text2", go.transform);
		credits.text3 = Column("Text3", go.transform);
		credits.text4 = Column("Text4", go.transform);
		credits.enemy_sprites = new Sprite[] { Resources.Load<Sprite>("Art/credits_enemy") };
		return go;
	}

	// A credits column: its text and the picture shown beside it on picture pages.
	static TextMeshPro Column(string name, Transform parent)
	{
		TextMeshPro t = Text(name, parent);
		Part<SpriteRenderer>("Picture", t.transform);
		return t;
	}

	// The "tester" enemy: its sprite (with the animation-event relay) and its hurtbox (TesterLogic makes it ipeas-only).
	static GameObject Tester()
	{
		GameObject go = Obj("Tester", null);
		Obj("Graphic", go.transform, typeof(SpriteRenderer), typeof(SpriteEventScript)).GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Art/tester");
		Hurt(go, go.transform, material: Hurtbox.HURTBOX_MATERIAL.NONE);
		go.AddComponent<TesterLogic>();
		return go;
	}
}
