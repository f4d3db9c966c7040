/// <summary>
/// Owner of a Hitbox: told what became of each attack its hitbox dealt.
/// </summary>
public interface IOwnHitbox
{
    void InformAttackResult(Hurtbox.AttackResult attack_result);
}
