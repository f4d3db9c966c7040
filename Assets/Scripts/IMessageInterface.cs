/// <summary>
/// Receiver of animation events and script messages (SpriteEventScript forwards to it).
/// </summary>
public interface IMessageInterface
{
    void InformEvent(int event_id);
    void InformStringEvent(string message);
}
