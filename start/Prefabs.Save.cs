// The save jobs' part of the scene: the save circle's animations as the controller asset would hold them, so that its
// save clip sends the events SaveCircleLogic waits for (the sound, then the haze and the "saved" line, then back to the spin).
using UnityEngine;
using static Prefabs;

public static class SavePrefabs
{
	/// <summary>Gives the save circle's animator its states: 50 the idle spin, 51 the save.</summary>
	public static void AnimateSaveCircle(Animator animator)
	{
		RuntimeAnimatorController controller = new RuntimeAnimatorController("anim");
		AnimationClip spin = new AnimationClip();
		spin.isLooping = true;
		controller.AddState(50, spin);
		AnimationClip save = new AnimationClip();
		save.length = 2f;
		save.AddEvent(StringEvent(0.5f, "fx1"));
		save.AddEvent(StringEvent(1f, "fx2"));
		save.AddEvent(StringEvent(2f, "spin_loop"));
		controller.AddState(51, save);
		animator.runtimeAnimatorController = controller;
	}
}
