/*
 * Draws a water stream as up to ten bullet objects spread along a ballistic path. SetPos records
 * each new shot's fire and hit times and derives how many drops fit the window at Delta spacing.
 * It places each visible drop on the path with time stretched so that every drop reaches the hit
 * time at its last visible moment.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterView2d : FireTraceView
{
    [SerializeField]
    protected GameObject Bullet;

    private const int Quantity = 10;
    private const float Delta = 0.3f;

    readonly List<GameObject> _bulletList = new List<GameObject>(Quantity);

    private Vector3 _firePos = Vector3.zero;

    private bool _isStarted;

    float _fireTime = float.MinValue;
    float _hitTime = float.MinValue;

    protected override void SetFrame(float localTime)
    {
        if (!_isStarted)
        {
            _isStarted = true;
        }
    }

    protected override void SetPos(float localTime, FireTraceModel model)
    {
        var gunnerView = _levelView.Layers.GetUnitView(model.gunner.Id);
        var shootTime = gunnerView != null ? model.GetShootTime(localTime) : localTime;
        // The count and stretch factor come from the window stored by the previous call, before a
        // newer shot updates it below.
        var dDelt = _hitTime - _fireTime;
        var iCount = Mathf.FloorToInt(dDelt / Delta);
        if (iCount > Quantity)
        {
            iCount = Quantity;
        }

        // When the window is an exact multiple of Delta one drop fewer is used so the divisor stays positive.
        if (iCount > 0 && dDelt - iCount * Delta <= 0f)
        {
            iCount--;
        }
        // Example: a 1.0 window gives 3 drops and koef = 1.0 / 0.1 = 10.
        var koef = dDelt / (dDelt - iCount * Delta);

        if (gunnerView != null && shootTime > _fireTime)
        {
            _fireTime = shootTime;
            _hitTime = model.GetHitTime(localTime);
            _firePos = _levelView.ToModel(gunnerView.FirePos);
        }
        for (int i = 0; i < iCount; i++)
        {
            var spriteRenderer = GetSprite(i);
            // Drop i shows only while at least i×Delta has passed since firing and at least
            // (iCount−i)×Delta remains before the hit.
            if (_hitTime - localTime < (iCount - i) * Delta)
            {
                spriteRenderer.SetActive(false);
                continue;
            }
            if (localTime - _fireTime < i * Delta)
            {
                spriteRenderer.SetActive(false);
                continue;
            }
            spriteRenderer.SetActive(true);

            var lt = _fireTime + (localTime - _fireTime - i * Delta) * koef;

            var pos = model.GetBallisticPos(lt, _firePos, Delta);
            spriteRenderer.transform.position = _levelView.FromModel(pos);
        }
    }

    /// <summary>
    /// Creates bullets lazily up to index i, each parented under the body and turned a further 40
    /// around z; they are reused across shots.
    /// </summary>
    private GameObject GetSprite(int i)
    {
        while (_bulletList.Count <= i)
        {
            var gameObj = Instantiate<GameObject>(Bullet);
            gameObj.transform.parent = _body.transform;
            gameObj.transform.Rotate(0, 0, i * 40);
            _bulletList.Add(gameObj);
        }
        return _bulletList[i];
    }
}
