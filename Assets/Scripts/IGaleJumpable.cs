using UnityEngine;

/// <summary>
/// Something the player can land on from above. It may change the player's velocity and says how
/// the player reacts.
/// </summary>
public interface IGaleJumpable
{
    GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity);
}
