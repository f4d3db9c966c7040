/*
 * Keeps a sprite at the water surface under a collider that is in the water, following its x
 * position each fixed step. Assign binds the target and the water box, picks an animation by the
 * target's width and resets the scale. The sprite shrinks while the target is fully under the
 * surface and grows back once the target reaches it. When the target is gone, inactive, above the
 * water or off to the side, _Exit tweens the sprite to zero, lowers the target's count in
 * WaterLogic.colliders_with_circles and recycles the object.
 */
using System.Collections.Generic;
using UnityEngine;


public class WaterCircleLogic : MonoBehaviour
{
    Transform _transform;
    SpriteRenderer _sprite;
    Animator _anim;

    /// <summary>
    /// The collider being followed; it is also the key into WaterLogic.colliders_with_circles.
    /// </summary>
    Collider2D _target;

    Collider2D _waters_collider;
    Bounds _waters_bounds;
    float _waters_surface_y;

    bool _water_can_move;

    bool _exiting;
    bool _hiding;

    /// <summary>
    /// Serves both as a distance margin around the water bounds and as the tween duration in
    /// seconds.
    /// </summary>
    const float SKIN_WIDTH = 0.1f;


    void Awake()
    {
        _transform = this.transform;
        _sprite = this.GetComponent<SpriteRenderer>();
        _anim = this.GetComponent<Animator>();
    }

    public void Assign(Collider2D target, BoxCollider2D waters_collider, Color color, string sort_layer_name, int sort_number, bool water_can_move = false)
    {
        _exiting = false;
        _hiding = false;

        _target = target;

        _waters_collider = waters_collider;
        _waters_bounds = waters_collider.bounds;
        _waters_surface_y = _waters_bounds.max.y;

        _water_can_move = water_can_move;

        _sprite.color = color;
        _sprite.sortingLayerName = sort_layer_name;
        _sprite.sortingOrder = sort_number;

        float width = target.bounds.size.x;

        // Width picks the animation: a width of 2.0 gives 1 and 1.0 gives 0, while targets wider
        // than 3 are recycled at once.
        if (width > 3.0f)
            this.gameObject.Recycle();
        else if (width > 1.5f)
            _anim.SetInteger(GL.anim, 1);
        else
            _anim.SetInteger(GL.anim, 0);

        // Restores full scale because an earlier exit or hide tween leaves a pooled object at
        // zero.
        _transform.localScale = Vector3.one;
    }

    void _Exit()
    {
        // Set first so that FixedUpdate stops calling _Exit, which keeps the shared count from
        // being lowered twice.
        _exiting = true;

        LeanTween.cancel(this.gameObject);
        LeanTween.scale(this.gameObject, Vector3.zero, SKIN_WIDTH).setOnComplete(_CleanUp);

        // A count of 2 drops to 1, and a count of 1 or less removes the key.
        if (WaterLogic.colliders_with_circles.ContainsKey(_target))
        {
            if (WaterLogic.colliders_with_circles[_target] <= 1)
                WaterLogic.colliders_with_circles.Remove(_target);
            else
                WaterLogic.colliders_with_circles[_target]--;
        }
    }
    void _CleanUp()
    {
        this.gameObject.Recycle();
    }

    void FixedUpdate()
    {
        if (_exiting)
            return;

        // Moving water needs its bounds read again each step; otherwise the values cached in
        // Assign are used.
        if (_water_can_move)
        {
            _waters_bounds = _waters_collider.bounds;
            _waters_surface_y = _waters_bounds.max.y;
        }

        if (_target == null || !_target.gameObject.activeInHierarchy)
        {
            _Exit();
            return;
        }

        Bounds b = _target.bounds;

        // Exits when the target's bottom is more than SKIN_WIDTH above the surface, or the target
        // is more than SKIN_WIDTH past either side of the water.
        if (b.min.y > _waters_surface_y + SKIN_WIDTH)   // go below surface
            _Exit();
        else if (b.min.x > _waters_bounds.max.x + SKIN_WIDTH || b.max.x < _waters_bounds.min.x - SKIN_WIDTH)   // move out of bounds
        {
            _Exit();
        }
        else
        {
            // When the target's top is below the surface, the sprite shrinks once and keeps its
            // last position. Otherwise it snaps to the target's x at surface height and, if
            // hidden, grows back over 0.25 s.
            if (b.max.y < _waters_surface_y)
            {
                if (!_hiding)
                {
                    LeanTween.cancel(this.gameObject);
                    LeanTween.scale(this.gameObject, Vector3.zero, SKIN_WIDTH);
                    _hiding = true;
                }
            }
            else
            {
                _transform.position = new Vector3(_target.transform.position.x, _waters_surface_y);

                if (_hiding)
                {
                    LeanTween.cancel(this.gameObject);
                    LeanTween.scale(this.gameObject, Vector3.one, SKIN_WIDTH * 2.5f);
                    _hiding = false;
                }
            }
        }
    }
}
