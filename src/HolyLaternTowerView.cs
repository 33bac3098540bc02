/*
 * Plays a tower with a shine beam. Each attack starts the shine once and repeats the tower's
 * attack clip until the shine ends. SetDirection keeps the shine at the fire point and turned
 * toward the clip's "shell2" point. The shine layer is visible only between the start and finish
 * of its actions.
 */
using UnityEngine;

public class HolyLaternTowerView : TowerView2d {

    [SerializeField]
    private UnitAnimator shineAnimator2D;

    private float oldAngle = 0f;
    private float botShift = 0f;

    /// <summary>
    /// Ties the shine layer's visibility to its own start and finish events.
    /// </summary>
    public void Start()
    {
        shineAnimator2D.onFinish += OnFinishShine;
        shineAnimator2D.onStart += OnStartShine;
    }

    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        if (lastAttack >= attack.Time)
            return;

        lastAttack = attack.Time;

        animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
        // shineEnd treats the shine's returned value as its duration.
        var shineEnd = lastAttack + shineAnimator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);

        if (!shineAnimator2D.IsReady)
            shineAnimator2D.gameObject.SetActive(true);

        // Attack clips are chained until they cover the shine. A shine of 5 with attacks of 2 from
        // time 10 gives attacks at 10, 12 and 14, leaving lastAttack at 16. A zero or negative
        // length ends the loop.
        while (lastAttack < shineEnd)
        {
            var attackLen = animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
            if (attackLen <= 0) break;
            lastAttack += attackLen;
        }
    }

    protected override void SetFrame(float localTime)
    {
        base.SetFrame(localTime);

        shineAnimator2D.SetFrame(localTime);
    }

    protected override void SetDirection(float angle, float localTime)
    {
        base.SetDirection(angle, localTime);
        // Setting the frame first makes the anchor points read below match the current frame.
        SetFrame(localTime);

        var shellPos = FirePos;
        shellPos.z += botShift;
        shineAnimator2D.transform.position = shellPos;

        var targetPos = animator2D.GetPoint("shell2");
        var delta1 = targetPos - shineAnimator2D.transform.position;
        var shellAngle = Utils2d.CalculateAngleByDirection(delta1);
        var angDelta = Mathf.Abs(shellAngle - oldAngle);
        // Only a change above 0.001 rotates the shine, by the difference from the angle last
        // applied. The depth shift chosen here is used from the next call.
        if (angDelta > 0.001f)
        {
            shineAnimator2D.transform.Rotate(Vector3.forward, shellAngle - oldAngle);
            oldAngle = shellAngle;

            bool isBot = animator2D.HasPoint("shell_bottom");
            botShift = isBot ? -0.03f : 0.0001f;
        }
    }

    private void OnStartShine(string actionName)
    {
        shineAnimator2D.gameObject.SetActive(true);
    }

    private void OnFinishShine(string actionName)
    {
        shineAnimator2D.gameObject.SetActive(false);
    }

}
