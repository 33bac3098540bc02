/*
 * Draws one projectile trace at a given local time, reading its model by id from the level's fire
 * trace dictionary. Create instantiates the shell prefab named by the firing gunner's view,
 * parents it under the fire trace layer and binds the level and the model. While the trace is
 * enabled its body is shown and moved along the model's view position. Otherwise the body is
 * hidden, and each new hit time triggers a single blow on the blow layer, tracked through
 * _lastHitTime.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FireTraceView : MonoBehaviour
{
    protected LevelView _levelView;
    protected GameObject _body;

    private readonly Vector3 _outOfScreenPosition = new Vector3(-1000f, 0f, 0f);
    private float _lastHitTime;

    public string Id { get; private set; }
    public FireTraceModel Model
    {
        get
        {
            FireTraceModel fireTrace;
            if (_levelView.Model.fireTraceDic.TryGetValue(Id, out fireTrace))
            {
                return fireTrace;
            }
            Debug.LogErrorFormat("FireTraceView.Model == null: id {0}", Id);
            return null;
        }
    }

    public static FireTraceView Create(LevelView levelView, FireTraceModel model)
    {
        var gunnerView = levelView.Layers.GetUnitView(model.gunner.Id);
        // When the gunner has no view, the empty trace prefab is used.
        var name = gunnerView != null ? gunnerView.shellPrefabName : "FireTrace/Empty";
        var templatePf = Main.Instance.Prefabs.GetFiretrace(name);
        var obj = Instantiate(templatePf);
        if (obj == null)
        {
            return null;
        }

        var view = obj.GetComponent<FireTraceView>();
        view.name = string.Format("FireTrace {0}", model.id);
        view.transform.SetParent(levelView.Layers.fireTrace.transform);
        view._levelView = levelView;
        view.SetModel(model);
        return view;
    }

    private void Awake()
    {
        // Starts off-screen with the body hidden until the first enabled frame.
        transform.position = _outOfScreenPosition;
        _body = transform.Find("Body").gameObject;
        _body.SetActive(false);
        
    }

    public void SetModel(FireTraceModel nextModel)
    {
        Id = nextModel.id;
        // Starting 0.1 below the first hit time makes that first hit count as new, so it still
        // produces a blow.
        _lastHitTime = nextModel.GetHitTime(0f) - 0.1f;
    }

    public void DrawState(float localTime)
    {
        var model = Model;

        if (model == null)
        {
            return;
        }

        if (model.IsEnable(localTime))
        {
            _body.SetActive(true);
            SetPos(localTime, model);
            SetFrame(localTime);
            Debug.AssertFormat(transform.localPosition != Vector3.zero,
                "FireTrace zero pos: time {0}/{1} tower {2}",
                localTime, _levelView.LocalTime, model.gunner.Id);

        }
        else
        {
            SetNoFrame();
            if (_lastHitTime > _levelView.LocalTime)
            {//if hit later
                return;
            }

            // A blow is shown only when the hit time is strictly later than the last one recorded,
            // so each hit makes one blow. With _lastHitTime 2.0, a hit time of 2.0 does nothing,
            // while 3.5 shows a blow and stores 3.5.
            var hitTime = model.GetHitTime(localTime);
            if (_lastHitTime >= hitTime)
            {
                return;
            }

            _lastHitTime = hitTime;
            ShowBlow(localTime, model);
        }
    }

    private void ShowBlow(float localTime, FireTraceModel model)
    {
        var target = model.GetTarget(localTime);
        var hitPos = GetTargetHit(localTime, model, target);
        // A zero vector is treated as having no usable hit position.
        if (hitPos == Vector3.zero)
        {
            Debug.LogErrorFormat("Blow zero pos");
            return;
        }
        _levelView.Layers.blow.CreateFireTrace(model, hitPos, target.Id);
    }

    private Vector3 GetTargetHit(float localTime, FireTraceModel model, UnitModel target)
    {
        // A target that is a live enemy with an active view is hit at its drawn body position; in
        // every other case the model's hit position is converted to view space.
        if (target is EnemyModel && ((EnemyModel) target).IsEnabled(localTime))
        {
            var targetView = _levelView.Layers.GetUnitView(target.Id);
            if (targetView != null && targetView.gameObject.activeInHierarchy)
            {
                return targetView.BodyPos;
            }

        }
        return _levelView.FromModel(model.GetHitPos(localTime));
    }

    protected virtual void SetPos(float localTime, FireTraceModel model)
    {
        transform.localPosition = _levelView.FromModel(model.GetViewPos(localTime));
    }

    protected virtual void SetDirection(float angle, float localTime)
    {
        // Rotates about Vector3.back, turned 180 degrees from the model angle.
        transform.rotation = Quaternion.AngleAxis(angle - 180, Vector3.back);
    }

    protected virtual void SetFrame(float localTime)
    {
    }
    protected virtual void SetNoFrame()
    {
        _body.SetActive(false);
    }
}
