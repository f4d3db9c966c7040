/// <summary>
/// Shape of the collider a Hitbox or TerrainLogic was built with. BOX first: an unset field is a box.
/// </summary>
public enum COLLISION_TYPE
{
    BOX,
    CIRCLE,
    POLYGON,
    LINE
}
