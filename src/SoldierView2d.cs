/*
 * Plays a soldier on one UnitAnimator from model time. An occasional idle variant is limited by a
 * per-soldier lastAction time and a lastIdle time shared by all soldiers, and walks and attacks
 * push lastAction forward. Death, summoning and healing spawn effects once per event time.
 */
using UnityEngine;

public class SoldierView2d : SoldierView {

    [SerializeField]
    private UnitAnimator _animator2D;

    /// <summary>
    /// Minimum wait, in time units, after a soldier's last action and between idle variants across
    /// all soldiers.
    /// </summary>
    private const float maxIdle = 60;

    /// <summary>
    /// Static, so one soldier playing the idle variant holds it back for every soldier.
    /// </summary>
    static private float lastIdle = float.MinValue;
    private float lastDeath = float.MinValue;
    private float lastHeal = float.MinValue;
    protected float lastSpell = float.MinValue;
    private float lastAction = float.MinValue;

    /// <summary>
    /// Length of this soldier's idle action.
    /// </summary>
    private float IdleAnimationTime
    {
        get { return Animator2D.GetLength(Animator2D.GetName(UnitAnimator.State.idle)); }
    }

    protected UnitAnimator Animator2D
    {
        get
        {
            // Falls back to the first UnitAnimator among the children and caches it.
            return _animator2D ?? (_animator2D = GetComponentInChildren<UnitAnimator>());
        }
    }

    protected override void SetPosition(Vector3 pos)
    {
        var localPos = pos;
        // z follows y divided by 100, so depth order tracks height on screen; for example, y 250
        // gives z 2.5.
        localPos.z = localPos.y / 100.0f;
        transform.position = localPos;
    }

    protected override void ShowIdleAnimation(float localTime)
    {
        Animator2D.PlayAction(UnitAnimator.State.idle, true, localTime);
        // With an idle length of 1, a variant at 100 sets lastAction to 120, so this soldier waits
        // past 180 and others wait past 160.
        if (localTime > lastAction + maxIdle && localTime > lastIdle + maxIdle)
        {
            lastAction = localTime + 20 * IdleAnimationTime;
            lastIdle = localTime;
            Animator2D.PlayAction(UnitAnimator.State.attack2, false, localTime);
        }
    }

    protected override void ShowWalkAnimation(float localTime)
    {
        Animator2D.PlayAction(UnitAnimator.State.walk, true, localTime);
        // Walking keeps lastAction at the current time, postponing the idle variant.
        if (lastAction < localTime)
            lastAction = localTime;
    }

    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        // Attacks at or before the last shown time are ignored, so repeated calls for one attack
        // do not restart it.
        if (lastAttack >= attack.Time)
            return;

        lastAttack = attack.Time;
        if (lastAction < lastAttack)
            lastAction = lastAttack;

        Animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
        Animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);

        // A range of zero or less uses the melee sound; otherwise the missile sound plays.
        if (Model.AbilityList[attack.Index].Range <= 0)
            SoundView.Instance.MeleeAttack(attack.Time);
        else
            SoundView.Instance.MessileAttack(attack.Time);

        if (lastSpell < lastAttack)
            lastSpell = lastAttack;
    }

    protected override void SetDirection(float angle, float localTime)
    {
        if (Animator2D == null || !Animator2D.IsReady)
            return;

        if (Mathf.Abs(lastAngle - angle) < AngleStep)
            return;

        lastAngle = angle;
        Animator2D.SetDirection(angle);
        // Clearing lastAttack lets the current attack replay in the new direction.
        lastAttack = float.MinValue;
    }

    protected override void SetFrame(float localTime)
    {
        Animator2D.SetFrame(localTime);
    }

    protected override void Die(float localTime)
    {
        SoldierModel model = Model;

        if (model == null)
            return;

        var deathTime = model.GetDeathTime(localTime);
        // The death effect is created once per death time, while the view is hidden on every call
        // with a model.
        if(deathTime > lastDeath)
        {
            lastDeath = deathTime;
            levelView.Layers.blow.CreateSoldierDeath(transform.position);
        }

        Hide();
    }

    public override void Born(float time)
    {
        base.Born(time);
        // Only soldiers without a tower get the summon effect and count toward the summon
        // achievement group.
        if (Model.Tower == null)
        {
            levelView.Layers.blow.CreateSoldierSummon(transform.position, time);
            levelView.AchieveByGroup((int)AchievementsGroup.SummonOwners);
        }
    }

    protected override void Heal(float time)
    {
        SoldierModel model = Model;

        if (model == null)
            return;

        // Each heal time spawns the effect and counts toward the achievement group once.
        if (lastHeal < time)
        {
            lastHeal = time;
            levelView.Layers.blow.CreateSoldierHeal(transform.position);
            levelView.AchieveByGroup((int)AchievementsGroup.HealingHeroes);
        }
    }
}
