/*
 * Drives a tower whose attack shows a burp stretched between the tower and its target. Two burp
 * layers and a smoke layer advance with the tower's frame. SetDirection aims burpAnimator1 from
 * the fire point toward the clip's "shell2" point and stretches it along y so its "target" point
 * reaches the current target's distance, with burpAnimator2 placed at that end. burpAnimator1 is
 * visible only between the start and finish of its actions.
 */
using UnityEngine;

public class BurperTowerView : TowerView2d {

    [SerializeField]
    private UnitAnimator burpAnimator1;
    [SerializeField]
    private UnitAnimator burpAnimator2;
    [SerializeField]
    private UnitAnimator SmokeAnimator2D;

    /// <summary>
    /// Angle already applied to burpAnimator1, so each turn rotates it only by the difference.
    /// </summary>
    private float oldAngle = 0f;
    /// <summary>
    /// Depth offset added to the fire point's z. It is chosen on a turn and used from the next
    /// SetDirection call.
    /// </summary>
    private float botShift = 0f;

    /// <summary>
    /// Ties burpAnimator1's visibility to its own start and finish events.
    /// </summary>
    public void Start()
    {
        burpAnimator1.onFinish += OnFinishBurp;
        burpAnimator1.onStart += OnStartBurp;
    }


    protected override void ShowIdleAnimation(float localTime)
    {
        base.ShowIdleAnimation(localTime);
        SmokeAnimator2D.PlayAction(UnitAnimator.State.idle, true, localTime);
    }

    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        if (lastAttack >= attack.Time)
            return;

        lastAttack = attack.Time;

        // The pre-attack is placed to end at the attack time, and the tower and both burp layers
        // start their attack together.
        animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
        animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
        burpAnimator1.PlayAction(UnitAnimator.State.attack, false, lastAttack);
        burpAnimator2.PlayAction(UnitAnimator.State.attack, false, lastAttack);

        if (!burpAnimator1.IsReady)
            burpAnimator1.gameObject.SetActive(true);

        if (!burpAnimator2.IsReady)
            burpAnimator2.gameObject.SetActive(true);

        SoundView.Instance.Burp(lastAttack); 
    }

    protected override void SetFrame(float localTime)
    {
        base.SetFrame(localTime);

        burpAnimator1.SetFrame(localTime);
        burpAnimator2.SetFrame(localTime);

        var pos = animator2D.GetPoint("smoke");
        if (pos == animator2D.transform.position)
        {
            SmokeAnimator2D.gameObject.SetActive(false);
        }
        else
        {
            SmokeAnimator2D.gameObject.SetActive(true);
            SmokeAnimator2D.transform.position = pos;
            SmokeAnimator2D.SetFrame(localTime);
        }
    }

    protected override void SetDirection(float angle, float localTime)
    {
        base.SetDirection(angle, localTime);
        // The frame is set first so the anchor points read below come from the current frame.
        SetFrame(localTime);

        // Aiming needs all three animators ready, because it reads their points and moves their
        // transforms.
        if(!animator2D.IsReady)
            return;

        if (!burpAnimator1.IsReady)
            return;

        if (!burpAnimator2.IsReady)
            return;

        var shellPos = FirePos;
        shellPos.z += botShift;
        burpAnimator1.transform.position = shellPos;

        var targetPos = animator2D.GetPoint("shell2");
        var delta1 = targetPos - shellPos;
        var shellAngle = Utils2d.CalculateAngleByDirection(delta1);
        // With a change of 0.001 or less nothing more is done, so the stretch below also runs only
        // when the aim turns.
        var angDelta = Mathf.Abs(shellAngle - oldAngle);
        if (!(angDelta > 0.001f))
            return;

        burpAnimator1.transform.Rotate(Vector3.forward, shellAngle - oldAngle);
        oldAngle = shellAngle;

        bool isBot = animator2D.HasPoint("shell_bottom");
        // When the bottom point exists, the burp is shifted 0.03 toward negative z; otherwise it
        // gets a tiny positive shift.
        botShift = isBot ? -0.03f : 0.0001f;

        // The model, fire trace, target and target view are looked up for this time, and any
        // missing link ends aiming without stretching.
        var towerModel = CellView.model[localTime];

        if (towerModel == null)
            return;

        var trace = towerModel.GetFireTrace(localTime);

        if (trace == null)
            return;

        var target = trace.GetTarget(localTime);
        if (target == null)
            return;

        var targetView = levelView.Layers.GetUnitView(target.Id);

        if (targetView == null)
            return;

        var depth1 = (this.transform.position - targetView.transform.position).magnitude;
        var depth2 = (shellPos - burpAnimator1.GetPoint("target")).magnitude;
        var scale = burpAnimator1.transform.localScale;
        // The y scale is multiplied by the tower-to-target distance over the
        // fire-point-to-"target"-point distance. For example, 3 over 1.5 doubles it, so the burp's
        // end lands at the target's distance.
        scale.y *= depth1 / depth2;
        burpAnimator1.transform.localScale = scale;

        var invScale = Vector3.one;
        // burpAnimator2 sits at the stretched end with the reciprocal y scale.
        invScale.y = 1f / scale.y;

        var pos = burpAnimator1.GetPoint("target");
        burpAnimator2.transform.position = pos;
        burpAnimator2.transform.localScale = invScale;
    }

    private void OnStartBurp(string actionName)
    {
        burpAnimator1.gameObject.SetActive(true);
    }

    private void OnFinishBurp(string actionName)
    {
        burpAnimator1.gameObject.SetActive(false);
    }
}
