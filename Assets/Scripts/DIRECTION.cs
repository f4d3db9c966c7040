/// <summary>
/// Facing or travel direction. LEFT is 0 and RIGHT is 1: GaleLogicOne casts (scale > 0 ? 0 : 1)
/// for dust behind a right-facing roll and StealerBirdLogic casts (is_right ? 1 : 0). Level and
/// script text name the values ("dir" keys), so the names must match that text exactly.
/// </summary>
public enum DIRECTION
{
    LEFT,
    RIGHT,
    UP,
    DOWN,
    NONE,
    LEFT_N_RIGHT    // both sides at once, e.g. a sight box looking left and right
}
