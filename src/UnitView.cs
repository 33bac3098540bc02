/*
 * Draws a unit on screen. Awake attaches an HP bar under the body's "UnitHPPoint" child, and
 * DrawHP shows that bar only while the unit is damaged. DrawBuffState adds or removes buff effect
 * views to match the model's state at the level's local time. Die runs a delayed hide, and Hide
 * moves the unit off-screen. The buff and HP helpers are protected, so subclasses decide when to
 * call them.
 */
using UnityEngine;

public class UnitView : GunnerView
{
    protected const float DEATH_DELAY_TIME = 2.0f;

    public float dieAnimationFinishTime
    {
        get;
        set;
    }

    public string Id
    {
        get;
        protected set;
    }

	/// <summary>
	/// Hide moves the unit here so that it stays out of view without being destroyed.
	/// </summary>
	private readonly Vector3 outOfScreenPosition = new Vector3( -1000, 0, 0 );

    public override void Awake()
    {
        // Body has to be resolved first, because the HP bar's anchor is looked up under it.
        if(body == null)
        {
            body = transform.Find("Body").gameObject;
        }

        GameObject go = GameObject.Instantiate(Main.Instance.Prefabs.GetCommon("UnitHP"));
        go.transform.SetParent(body.transform.Find("UnitHPPoint"));

        go.transform.localPosition = Vector3.zero;

        // The bar's width is later set by scaling this transform; its parent is toggled to show or
        // hide the whole bar.
        hpSpriteScalerTransform = go.transform.Find("Scaler");

        base.Awake();
    }

    public override void Hide ()
    {
        base.Hide ();

		hpSpriteScalerTransform.parent.gameObject.SetActive(false);

		transform.position = outOfScreenPosition;
    }

    protected virtual void SetPosition(Vector3 pos)
    {
        transform.position = pos;
    }

    /// <summary>
    /// The first call, while the finish time is zero or less, arms the timer at time plus 20
    /// (DEATH_DELAY_TIME times 10). For example, time 5 gives a finish time of 25. Later calls hide
    /// the unit once time reaches that value.
    /// </summary>
    protected virtual void Die(float time)
    {
        if(dieAnimationFinishTime <= 0)
        {
            dieAnimationFinishTime = time + DEATH_DELAY_TIME * 10;
        }
        else if (time >= dieAnimationFinishTime)
        {
            Hide();
        }
    }

    public virtual void Born(float time)
    {
        body.SetActive(true);
    }

    protected virtual void Heal(float time)
    {

    }

    /// <summary>
    /// For each buff, a view is created when the buff is active and none exists yet. When the buff
    /// ends, the view's body is deactivated and the reference dropped, so a later activation
    /// creates a new view.
    /// </summary>
    protected void DrawBuffState(UnitModel model)
    {
        if (model.PoisonBuff(levelView.LocalTime))
        {
            if (poison2d == null)
            {
                poison2d = levelView.Layers.blow.CreatePoison(this);
            }
        }
        else
        {
            if (poison2d != null)
            {
                poison2d.body.SetActive(false);
                poison2d = null;
            }
        }

        if (model.Shield(levelView.LocalTime))
        {
            if (shield2d == null)
            {
                shield2d = levelView.Layers.blow.CreateShield(this);
            }
        }
        else
        {
            if (shield2d != null)
            {
                shield2d.body.SetActive(false);
                shield2d = null;
            }
        }

        if (model.Boost(levelView.LocalTime))
        {
            if (boost2d == null)
            {
                boost2d = levelView.Layers.blow.CreateBoost(this);
            }
        }
        else
        {
            if (boost2d != null)
            {
                boost2d.body.SetActive(false);
                boost2d = null;
            }
        }

        // Stun takes priority over slow. While the unit is stunned, any slow view is removed and
        // slow is not checked.
        if (model.Stun(levelView.LocalTime))
        {
            if (stun2d == null)
            {
                stun2d = levelView.Layers.blow.CreateStun(this);
            }

            if (slow2d != null)
            {
                slow2d.body.SetActive(false);
                slow2d = null;
            }

        }
        else
        {
            if (stun2d != null)
            {
                stun2d.body.SetActive(false);
                stun2d = null;
            }

            if (model.SlowBuff(levelView.LocalTime))
            {
                if (slow2d == null)
                {
                    slow2d = levelView.Layers.blow.CreateSlow(this);
                }
            }
            else
            {
                if (slow2d != null)
                {
                    slow2d.body.SetActive(false);
                    slow2d = null;
                }
            }
        }

    }

    protected void DrawHP(float health,float hp)
    {
        // The bar is shown only below full health, with its x scale set to the health fraction.
        // For example, 30 out of 120 gives 0.25.
        if(health < hp)
        {
            hpSpriteScalerTransform.parent.gameObject.SetActive(true);
            hpSpriteScalerTransform.localScale = new Vector3(health / hp, 1, 1);
            
        }
        else
        {
            hpSpriteScalerTransform.parent.gameObject.SetActive(false);
        }
    }

    private BuffView2d poison2d;
    private BuffView2d shield2d;
    private BlowView boost2d;
    private BuffView2d stun2d;

    private BuffView2d slow2d;

    private Transform hpSpriteScalerTransform;
}
