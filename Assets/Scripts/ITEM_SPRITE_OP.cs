/// <summary>
/// What GaleLogicOne._ItemSpriteOperations does with the item sprite shown above or in front of the player.
/// </summary>
public enum ITEM_SPRITE_OP
{
    DISPLAY_OVER_HEAD,
    TAKE_OUT_TO_CONSUME,
    TAKE_OUT_TO_COOK,
    DISAPPEAR_SHRINK,
    DISAPPEAR_FADE
}
