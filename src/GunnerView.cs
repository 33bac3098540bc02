/*
 * Base view for firing units, holding the level reference, a Body child that is shown or hidden,
 * and prefab names for shells and explosions. Awake finds the body and hides it straight away.
 */
using UnityEngine;

public class GunnerView : MonoBehaviour
{
    [SerializeField] public string shellPrefabName = "FireTrace/Empty";
    [SerializeField] protected string explodePrefabName = "Blow";

    protected LevelView levelView;
    protected GameObject body;

    protected float lastAttack = float.MinValue;
    protected float lastAngle = float.MinValue;
    /// <summary>
    /// Turns smaller than this many degrees keep the current facing.
    /// </summary>
    protected const float AngleStep = 10f;

    public virtual void Awake()
    {
        if (body == null)
            body = transform.Find("Body").gameObject;
        Hide();
    }

    public virtual void Hide()
    {
        body.SetActive(false);
        // Any BlowView children are handed back to the blow layer's pool when the view hides.
        var fireTrace = gameObject.GetComponentsInChildren<BlowView>();
        foreach (var trace in fireTrace)
        {
            levelView.Layers.blow.RemoveToPool(trace);
        }
    }

    public virtual Vector3 FirePos
    {
        // Both positions default to the transform position; subclasses can override them.
        get { return transform.position; }
    }

    public virtual Vector3 BodyPos
    {
        get { return transform.position; }
    }

    public virtual string GetExplode(FireTraceModel fireTrace)
    {
        // The explosion name does not depend on the trace, and by default there is no secondary
        // explosion.
        return explodePrefabName;
    }

    public virtual string GetSecondaryExplode(FireTraceModel fireTrace)
    {
        return string.Empty;
    }
}
