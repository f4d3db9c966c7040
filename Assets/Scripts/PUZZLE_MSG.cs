/// <summary>
/// Message sent between puzzle elements sharing an id (LevelBuildLogic.BroadcastPuzzleMsg).
/// Level data, GIS commands and save queries name the values, so the names must match that text.
/// NONE is first so a fresh PUZZLE_MSG[] reads as no message.
/// </summary>
public enum PUZZLE_MSG
{
    NONE,
    ACTIVATE,
    OFF,
    TOGGLE,
    FLIP_ON,
    FLIP_OFF,
    SAW_TRUE,
    SAW_FALSE,
    RECYCLE
}
