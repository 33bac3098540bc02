/*
 * A pooled visual effect with a child named Body. Awake hides it and StartBlow shows it. In the
 * base SetFrame the effect grows from zero over three seconds and then hides itself. DrawState
 * reports false once Body is inactive, and BlowLayerView uses that to return the view to its pool.
 */
using UnityEngine;

public class BlowView : MonoBehaviour
{
    private const float ANIMATION_DURATION = 3f;

    public string prefabName;
    public float started;
    public int radius;
    public string targetId;
    public GameObject body;

    protected LevelView levelView;

    #region Public

    public static BlowView Create(LevelView levelView, string prefabName)
    {
        var bodyPrefab = Main.Instance.Prefabs.GetFiretrace(prefabName);
        Debug.AssertFormat(bodyPrefab != null, "Can't find prefab: {0}", prefabName);

        var go = Instantiate(bodyPrefab);
        var view = go.GetComponent<BlowView>();

        // Parented under the level's blow layer; prefabName is the key the pool matches on.
        view.transform.SetParent(levelView.Layers.blow.transform);
        view.levelView = levelView;
        view.prefabName = prefabName;
        return view;
    }

    public bool DrawState(float localTime)
    {
        if (!this.body.activeInHierarchy)
        {
            return false;
        }
        this.SetFrame(localTime);
        return true;
    }

    #endregion

    #region Private

    public void Awake()
    {
        this.body = this.transform.Find("Body").gameObject;
        this.body.SetActive(false);
    }

    public void StartBlow(float localTime)
    {
        this.started = localTime;
        this.body.transform.localScale = Vector3.one;
        this.body.SetActive(true);
    }

    protected virtual void SetFrame(float localTime)
    {
        // After started + 3 the body is hidden. Before that, scale is (elapsed / 3, clamped to
        // 0..1) times radius * cell width / 1000. With radius 200 and width 50 the full size is
        // 10, so at 1.5 s it is 5. A radius of 0 keeps the scale at zero.
        if (localTime > this.started + ANIMATION_DURATION)
        {
            this.body.SetActive(false);
        }
        else
        {
            this.body.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one,
                (localTime - this.started) / ANIMATION_DURATION) * (radius * ControlData.instance.mapCellSize.width / 1000f);
        }
    }

    #endregion
}
