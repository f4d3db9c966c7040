/// <summary>
/// Owner of a Hurtbox: told of each attack that lands on it. Returns whether the hit counted.
/// </summary>
public interface IOwnHurtbox
{
    bool ReceiveAttackResult(Hurtbox.AttackResult attack_result);
}
