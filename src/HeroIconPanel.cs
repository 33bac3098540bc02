/*
 * Shows the current hero's portrait, health bar and respawn countdown in the level HUD. Load
 * subscribes UpdateProgress to the level's time-progress event and AnimateLvlUp to the hero's
 * level-up event, then draws once with a progress of zero. Each redraw reads the level's local
 * time instead of the value passed in.
 */
using System;
using Garmerel.Uniswf;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class HeroIconPanel : MonoBehaviour {
    [SerializeField]
    private RectTransform _hpSlider;
    [SerializeField]
    private SimpleUIAnimator _bottomAnimator;
    [SerializeField]
    private SimpleUIAnimator _topAnimator;
    [SerializeField]
    private Animator _sizeAnimator;
    [SerializeField]
    public Button HeroBtn;
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private Text timer;
    private LevelView _levelView;

    /// <summary>
    /// Must run before any UpdateProgress call, since UpdateProgress reads _levelView. The portrait
    /// is skipped when the player's hero id is zero or negative.
    /// </summary>
    public void Load(LevelView parent) {
        _levelView = parent;
        _levelView.OnLevelTimeProgressChange += UpdateProgress;
        _levelView.Layers.hero.OnLevelUp += AnimateLvlUp;
        UpdateProgress(0);

        int id = Main.Instance.player.Model.currentHeroId;
        if (id <= 0)
            return;

        if (_icon != null) {
            _icon.sprite = HeroIconLoader.GetSprite(id, HeroIconLoader.Type.small);
            _icon.SetNativeSize();
        } else {
            Debug.LogErrorFormat("HeroIconPanel.icon = null!");
        }
    }

    public void AnimateLvlUp() {
        _bottomAnimator.Play(new[] { UnitAnimator.State.attack });
        _topAnimator.Play(new[] { UnitAnimator.State.attack });
        _sizeAnimator.SetTrigger("Animate");
    }

    public void UpdateProgress(float value) {
        var time = _levelView.LocalTime;
        var hero = _levelView.Model.GetHero(time);
        if (hero == null)
            return;
        // At zero health the timer is shown. For example, a birth time of 150 at local time 100
        // gives 50/10, shown as 5 followed by the localized seconds word. Each birth time at or
        // after now writes the text, so the last such entry in the sequence sets it.
        var hp = hero.HealthHistory[time];
        if (hp > 0) {
            timer.enabled = false;
        } else {
            timer.enabled = true;
            foreach (var respawn in hero._birthTime) {
                if (respawn >= time) {
                    timer.text = string.Format("{0} {1}", (int) ((respawn - time)/10), LocaleData.instance.commonSecond);
                }
            }
        }

        if (hero != null) {
            gameObject.SetActive(true);
            // The bar width is 200 scaled by the health fraction, so half health gives 100. The
            // height is kept.
            _hpSlider.sizeDelta = new Vector2(200 * hero.HealthHistory[time] / hero.HealthHistory.maxValue, _hpSlider.sizeDelta.y);
        } else {
            gameObject.SetActive(false);
        }
    }
}
