/// <summary>
/// The player's stats (GaleInteracter.stats). A struct, so the field always holds a value and
/// callers change it in place through PT2.gale_interacter.stats.
/// </summary>
[System.Serializable]
public struct GaleStats
{
    public int hp;
    public int max_hp;
    public float stamina;
    public float max_stamina;
    public float stamina_buff;      // extra stamina from food, used up before stamina
    public float attack_buff;       // attack boost from food, counts down
    public float lift_power;
}
