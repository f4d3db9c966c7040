// GL's layer masks and collision casts, through a game caller: a conveyor belt (ConveyerLogic)
// carries what rests on it, found with GL.C_RecursiveBoxGrab against real colliders.
using System;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class GLTests : IDisposable {
	public GLTests() { Engine.Reset(); }

	public void Dispose() { Engine.Reset(); }

	static GameObject Crate(string name, int layer, Vector3 position) => ComponentsTests.Block(name, layer, position, Vector2.one);

	[Fact]
	public void ABeltCarriesTheStackOnItButNotWhatStandsBesideIt() {
		ComponentsTests.Belt();	// a 5 x 1 belt, top at y 0.5

		GameObject low = Crate("low", GL.num_layer_LOOT, new Vector3(0f, 1f, 0f));			// on the belt
		GameObject high = Crate("high", GL.num_layer_LIFTABLE, new Vector3(0f, 2f, 0f));	// on the low one
		GameObject aside = Crate("aside", GL.num_layer_LOOT, new Vector3(4f, 1f, 0f));		// off the belt's end

		Engine.Run(30);

		Assert.True(low.transform.position.x > 0.3f);
		Assert.Equal(low.transform.position.x, high.transform.position.x, 3);
		Assert.Equal(4f, aside.transform.position.x, 3);
	}
}
