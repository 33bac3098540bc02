/*
 * Draws the level's hero at a given local time, fetching the hero model from the level at the
 * current local time on every access. Create instantiates a hero prefab by hero data id, falls
 * back to a common prefab, and parents it under the hero layer. While the hero is enabled, each
 * frame updates buffs, position, facing, attacks, heals and the idle or walk animation, calling
 * Born when the body is inactive. When the hero is disabled, Die is called while the body is still
 * active.
 */
using UnityEngine;

public class HeroView : UnitView
{
    private Vector3 lastFramePosition;
    private GameObject flag;

    public static string PrefabName
    {
        get
        {
            // Example: hero data id 2 gives "Hero/HeroLow2" on low memory and "Hero/Hero2"
            // otherwise.
            return "Hero/Hero" +
               ((Main.Instance.player.Model.HasLowMemory) ? "Low" : string.Empty);
        }
    }

    public HeroModel Model
    {
        get { return levelView.Model.GetHero(levelView.LocalTime); }
    }

    public static HeroView Create(LevelView levelView)
    {
        var hero = levelView.Model.GetHero(levelView.LocalTime);
        var heroPrefab = Main.Instance.Prefabs.GetHero(PrefabName + hero.data.id);

        if (heroPrefab == null)
        {
            heroPrefab = Main.Instance.Prefabs.GetCommon("Hero_uniswf"); 
        }

        var newView = Instantiate(heroPrefab);
        newView.transform.SetParent(levelView.Layers.hero.transform);

        var heroView = newView.GetComponent<HeroView>();
        heroView.levelView = levelView;
        heroView.name = string.Format("Hero {0}", hero.Id);

        // Runs on every creation with the hero's data id.
        Main.Instance.player.TryUnlockHeroGoogleAchievement(hero.data.id);
        return heroView;
    }

    public void DrawState(float localTime)
    {
        var model = Model;
        // Health is drawn every frame, whether the hero is enabled or not.
        DrawHP(model.HealthHistory[localTime], model.levelData.hp);

        if (model.IsEnabled(localTime))
        {
            // Zero marks the hero as alive.
            dieAnimationFinishTime = 0;
            DrawBuffState(model);
            var position = model.GetPosition(localTime);
            var direction = model.GetDirection(localTime);
            SetPosition(levelView.FromModel(position));
            SetDirection(direction, localTime);

            if (!body.activeInHierarchy)
            {
                // An inactive body on an enabled frame means the hero is appearing, so Born runs.
                Born(localTime);
            }
            Debug.AssertFormat(transform.localPosition != Vector3.zero,
                "Hero zero pos: time {0}/{1}",
                localTime, levelView.LocalTime);
            var attack = model.GetNextAnimation(localTime);

            if (attack != null)
            {
                ShowAttackAnimation(attack);
            }

            var healTime = model.GetNextHeal(localTime);
            if (healTime < float.MaxValue)
            {
                Heal(healTime);
            }

            // Movement since the last frame picks walk over idle; unlike EnemyView, these
            // animations are timed from localTime.
            if (lastFramePosition == transform.position)
            {
                ShowIdleAnimation(localTime);
            }
            else
            {
                ShowWalkAnimation(localTime);
            }

            SetFrame(localTime);
            lastFramePosition = transform.position;
        }
        else
        {
            if (body.activeInHierarchy)
            {
                Die(localTime);
            }
        }
    }

    protected virtual void ShowIdleAnimation(float localTime)
    {
    }

    protected virtual void ShowWalkAnimation(float localTime)
    {
    }

    protected virtual void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
    }

    protected virtual void SetDirection(float angle, float localTime)
    {
        var direction = Utils2d.CalculateDirectionByAngle(angle);
        body.transform.rotation = Quaternion.LookRotation(direction, Vector3.back);
    }

    protected virtual void SetFrame(float localTime)
    {
    }
}
