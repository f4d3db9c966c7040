/*
 * A box-collider zone configured either as a song field, from a semicolon-separated key=value
 * string, or as a plain rect zone that only carries a message. SetAttributesForSongField resets
 * state, sizes the collider and parses the keys; it may recycle the object at once when a "ql"
 * expression is false, and it can register a named transform with the director. Later,
 * PerformSongFieldEffect (on a matching song index) or PerformFreeFlowingSong (gated by
 * spheralis_only) runs the stored GIS instructions and may recycle the zone. Both then animate the
 * registered "song_statue", whose two-second value tween spawns lingering particles.
 */
using UnityEngine;

public class AIZone : MonoBehaviour
{
    private Transform _transform;
    private BoxCollider2D _bc;

    public string message;
    public int learnable_song;

    /// <summary>
    /// Song index that PerformSongFieldEffect must match exactly; _ClearState sets it to -1.
    /// </summary>
    private int _desired_song;
    public string free_form_song;
    private bool _remove_on_activation;
    private string _GIS_cmd;
    private bool _spheralis_only;
    /// <summary>
    /// Statue position and particle counter captured by _AnimateEffectsSongStatue and read by each
    /// tick of _TweenLingeringParticles.
    /// </summary>
    private Vector3 _song_statue_position;
    private int _song_statue_particles;

    /// <summary>
    /// Both SetAttributes methods use _bc and _transform, so Awake has to run before either is
    /// called.
    /// </summary>
    private void Awake()
    {
        _bc = GetComponent<BoxCollider2D>();
        _transform = transform;
    }

    /// <summary>
    /// Puts the parsed fields back to their unset values so a reused object keeps nothing from a
    /// previous configuration; _spheralis_only is not touched here, so SetAttributesForSongField
    /// sets it itself.
    /// </summary>
    private void _ClearState()
    {
        this.learnable_song = -1;
        this._desired_song = -1;
        this.free_form_song = null;
        this._remove_on_activation = false;
        this._GIS_cmd = null;
        this.message = null;
    }

    /// <summary>
    /// Example: "desired_song=2;GIS=x;remove" gives _desired_song 2, _GIS_cmd "x" and
    /// _remove_on_activation true. Flag keys such as "remove" need no '=' value, but the keys that
    /// read pair[1] do.
    /// </summary>
    public void SetAttributesForSongField(string attributes_to_parse, float width, float height)
    {
        gameObject.layer = GL.num_layer_SongField;
        this._ClearState();
        _bc.enabled = true;
        this._bc.size = new Vector2(width, height);
        this._remove_on_activation = false;
        this._spheralis_only = false;
        string name = null;

        // Semicolon delimited.
        string[] attributes = attributes_to_parse.Split(';');

        for (int i = 0; i < attributes.Length; i++)
        {
            // Equals delimited.
            string[] pair = attributes[i].Split('=');
            switch (pair[0])
            {
                case "desired_song":
                    this._desired_song = int.Parse(pair[1]);
                    break;

                case "free_form":
                    this.free_form_song = pair[1];
                    break;

                case "GIS":
                    this._GIS_cmd = pair[1];
                    break;

                case "name":
                    name = pair[1];
                    break;

                case "can_learn":
                    this.learnable_song = int.Parse(pair[1]);
                    break;

                case "remove":
                    this._remove_on_activation = true;
                    break;

                // A false expression recycles the zone and returns, so later keys and the name
                // registration are skipped.
                case "ql":
                    if (!PT2.save_file.QL_EvaluateExpression(pair[1]))
                    {
                        this.gameObject.Recycle();
                        return;
                    }
                    break;

                case "spheralis_only":
                    this._spheralis_only = true;
                    break;

                // Any unknown key throws, including the empty segment left by a trailing ';'.
                default:
                    throw new System.Exception("Camera 'config' object encountered an unrecognized property: " + pair[0]);
            }
        }

        // Registration overwrites any earlier transform stored under the same name.
        if (name != null)
        {
            PT2.director.name_transform_map[name] = this._transform;
        }
    }

    /// <summary>
    /// The PANSELO_SONG_RESET command is sent whenever the desired song is 3, whatever the result.
    /// The method returns false only for a spheralis-only zone that is reached without the
    /// spheralis.
    /// </summary>
    public bool IsAccessible(bool using_spheralis)
    {
        if (_desired_song == 3)
        {
            PT2.gale_script.SendGaleCommand(GALE_CMD.PANSELO_SONG_RESET, 0f);
        }

        if (_spheralis_only && !using_spheralis)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// GIS runs first, then the optional recycle; the statue animation still runs after a recycle.
    /// </summary>
    public void PerformSongFieldEffect(int song_index)
    {
        if (song_index != this._desired_song)
        {
            return;
        }
        PT2.GIS_ProcessInstructions(this._GIS_cmd, this._transform.position);
        if (this._remove_on_activation)
        {
            this.gameObject.Recycle();
        }
        this._AnimateEffectsSongStatue();
    }

    /// <summary>
    /// Unlike PerformSongFieldEffect, this does not check the song index; only the spheralis gate
    /// applies.
    /// </summary>
    public void PerformFreeFlowingSong(bool using_spheralis)
    {
        if (_spheralis_only && !using_spheralis)
        {
            return;
        }

        PT2.GIS_ProcessInstructions(this._GIS_cmd, this._transform.position);
        if (this._remove_on_activation)
        {
            this.gameObject.Recycle();
        }
        this._AnimateEffectsSongStatue();
    }

    /// <summary>
    /// Does nothing unless a "song_statue" transform is registered. Otherwise it tints the statue
    /// toward translucent cyan and back to white and shakes it, along with "statue_white" if that
    /// is registered. It then tweens a value from 0 to 30 over 2 seconds to feed
    /// _TweenLingeringParticles.
    /// </summary>
    private void _AnimateEffectsSongStatue()
    {
        if (!PT2.director.name_transform_map.ContainsKey("song_statue"))
        {
            return;
        }
        SpriteRenderer statue_sprite = PT2.director.name_transform_map["song_statue"].GetComponent<SpriteRenderer>();
        PT2.juicer.J_ColorLerp(statue_sprite, false, statue_sprite.color, GL.C_HexToColor("00FBFF", 191), 1f, 0f, LeanTweenType.linear, null, false, 1f);
        PT2.juicer.J_ColorLerp(statue_sprite, false, GL.C_HexToColor("00FBFF", 191), Color.white, 1f, 1f, LeanTweenType.linear, null, false, 1f);
        PT2.juicer.J_ShakeAdvanced(statue_sprite.transform, statue_sprite.transform.position, 1f, 0.03125f, 0, true, LeanTweenType.linear, null, 0f, true);
        if (PT2.director.name_transform_map.ContainsKey("statue_white"))
        {
            PT2.juicer.J_ShakeAdvanced(PT2.director.name_transform_map["statue_white"], statue_sprite.transform.position, 1f, 0.03125f, 0, true, LeanTweenType.linear, null, 0f, true);
        }
        this._song_statue_position = statue_sprite.transform.position;
        this._song_statue_particles = 0;
        LeanTween.value(PT2.OBJ_CLR_ON_LVL_LOAD, new System.Action<float>(this._TweenLingeringParticles), 0f, 30f, 2f);
    }

    /// <summary>
    /// Spawns at most one particle per tween tick, and only while the counter is behind the tweened
    /// value. The counter steps by 1 up to 11, then by 2 to 21, then by 3 to 30, so a full tween
    /// yields 11+5+3 = 19 particles.
    /// </summary>
    private void _TweenLingeringParticles(float num_particle)
    {
        if (this._song_statue_particles < (int)num_particle)
        {
            if (this._song_statue_particles > 20)
            {
                this._song_statue_particles += 3;
            }
            else if (this._song_statue_particles > 10)
            {
                this._song_statue_particles += 2;
            }
            else
            {
                this._song_statue_particles++;
            }
            // A random point in the 2x2 square centred on the statue.
            Vector3 pos = new Vector3(this._song_statue_position.x - 1f + 2f * Random.value, this._song_statue_position.y - 1f + 2f * Random.value, 0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, pos, 0, Vector2.one, DIRECTION.UP, GL.white_color, false);
        }
    }

    /// <summary>
    /// The raw attribute string becomes the message unparsed; the remaining song fields keep their
    /// cleared values.
    /// </summary>
    public void SetAttributesForRectZone(string attributes, float width, float height)
    {
        gameObject.layer = GL.num_layer_AIZone;

        this._ClearState();
        _bc.enabled = true;
        this._bc.size = new Vector2(width, height);
        message = attributes;
    }
}
