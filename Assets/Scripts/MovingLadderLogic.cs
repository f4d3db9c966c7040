/*
 * Moves its object by (vx, vy) units per second each physics tick, reversing direction every 101
 * ticks. It moves one attached transform by the same step so that transform rides along.
 */
using UnityEngine;

public class MovingLadderLogic : MonoBehaviour
{
    public float vx = 4f;
    public float vy;

    private int wait_frames;
    private Transform _attached_entity;

    private void Start()
    {
    }

    public void AttachToLadder(Transform attaching_entity)
    {
        _attached_entity    = attaching_entity;
    }

    /// <summary>
    /// Any call clears the single attachment; the argument is not compared.
    /// </summary>
    public void DetachFromLadder(Transform detaching_entity)
    {
        _attached_entity    = null;
    }

    private void FixedUpdate()
    {
        wait_frames++;
        if (wait_frames > 100)
        {
            wait_frames = 0;
            vx = -vx;
            vy = -vy;
        }
        transform.Translate(new Vector3(vx*Time.deltaTime, vy*Time.deltaTime));

        if (_attached_entity != null)
        {
            _attached_entity.Translate(new Vector3(vx*Time.deltaTime, vy*Time.deltaTime));;
        }
    }
}
