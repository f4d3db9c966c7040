/// <summary>
/// A puzzle piece that reacts to messages broadcast on its puzzle id (LevelBuildLogic).
/// </summary>
public interface IPuzzleElement
{
    void Activate(PUZZLE_MSG new_message);
}
