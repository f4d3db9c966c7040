/*
 * Forwards animation events, integer or string, to the assigned client, which must be set first.
 */
using UnityEngine;

public class SpriteEventScript : MonoBehaviour {
    public IMessageInterface client;
    public void SendAnimEvent(int event_id) {
        client.InformEvent(event_id);
    }

    public void SendAnimEventString(string event_msg) {
        client.InformStringEvent(event_msg);
    }
}
