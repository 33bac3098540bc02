/*
 * Draws one enemy of the level at a given local time, reading its state from the level model's
 * enemy dictionary by Id on every access. Create picks a prefab by level and enemy root id,
 * parents it under the enemy layer and binds it to the level and the model id. DrawState chooses a
 * phase by time. Before birth it shows a birth animation or hides; after birth it removes finished
 * enemies, plays death for killed ones, and otherwise updates buffs, facing, attacks, heals and
 * the idle or walk animation. The animation hooks are empty virtual methods for subclasses.
 */
using UnityEngine;

public class EnemyView : UnitView
{
    private Vector3 lastFramePosition;

    public EnemyModel Model
    {
        get
        {
            EnemyModel enemy;
            // The lookup runs on every access, so once the model leaves the level this logs an
            // error and yields null.
            if (levelView.Model.enemyDic.TryGetValue(Id, out enemy))
            {
                return enemy;
            }
            Debug.LogErrorFormat("EnemyView model=null Id {0}", Id);
            return null;
        }
    }

    public static EnemyView Create(LevelView levelView, EnemyModel model)
    {
        // Example: with low memory on level 40 and rootId 3 the name is "Enemy/EnemyLow3";
        // otherwise it is "Enemy/Enemy3".
        var name = PrefabName(levelView.Model.data.id) + model.Data.rootId;
        var enemyPf = Main.Instance.Prefabs.GetEnemy(name);

        if (enemyPf == null)
        {
            Debug.LogErrorFormat("Can't create EnemyView: {0}", name);
            // Falls back to variant 1 of the same prefix, so a missing prefab still yields an
            // enemy.
            enemyPf = Main.Instance.Prefabs.GetEnemy(PrefabName(levelView.Model.data.id)+"1");
        }

        var enemyObj = Instantiate(enemyPf);
        enemyObj.transform.SetParent(levelView.Layers.enemy.transform);
        var enemyView = enemyObj.GetComponent<EnemyView>();
        // levelView must be set before SetModel and before any DrawState, since Model reads the
        // level through it.
        enemyView.levelView = levelView;
        enemyView.SetModel(model);
        return enemyView;
    }

    public static string PrefabName(int levelId)
    {
        // The Low variant is used only when the player model reports low memory and the level id
        // is 35 or more; level 34 never uses it.
        return "Enemy/Enemy" +
               ((Main.Instance.player.Model.HasLowMemory && levelId >= 35) ? "Low" : string.Empty);
    }

    public override void Awake()
    {
        // Keeps an inspector-assigned body if present, otherwise takes the child named Body,
        // before the base Awake runs.
        if (body == null)
            body = transform.Find("Body").gameObject;
        
        base.Awake();
    }

    public void SetModel(EnemyModel nextModel)
    {
        Id = nextModel.Id;
        gameObject.name = string.Format("Enemy {0}", Id);
    }

    public void DrawState(float localTime)
    {
        // Model is read once, so the lookup and its error log happen at most once per draw.
        var model = Model;
        Debug.AssertFormat(Id == model.Id, "EnemyView.DrawState Id {0} model.Id {1}", Id, model.Id);
        var modelPosition = model.GetPosition(localTime);
        var hp = model.HealthHistory[localTime];
        SetPosition(levelView.FromModel(modelPosition));
        DrawHP(hp, model.Data.hp);

        // In this branch the default ShowBirthAnimation returns localTime > birthTime, which is
        // false, so the base view hides; a subclass overrides it to show an entrance.
        if (localTime < model.BirthTime)
        {
            if (ShowBirthAnimation(localTime, model.BirthTime))
            {
                body.SetActive(true);
                var direction = model.GetDirection(localTime);
                SetDirection(direction, localTime);
                SetFrame(localTime);
                lastFramePosition = transform.position;
            }
            else
            {
                Hide();
                return;
            }
        }
        else
        {
            if (model.IsFinished(localTime))
            {
                // A finished enemy is taken out of the enemy layer, which destroys this object, so
                // drawing stops here.
                levelView.Layers.enemy.Remove(this);
                return;
            }

            if (model.IsKilled(localTime))
            {
                levelView.UpdateMoneyView();
                Die(localTime);
            }
            else
            {
                // While the body is inactive after birth, the frame calls Born instead of drawing
                // movement.
                if (body.activeInHierarchy)
                {
                    // Zero marks the enemy as alive for EnemyLayerView.CreateAll, whose removal
                    // check skips a zero finish time.
                    dieAnimationFinishTime = 0;
                    DrawBuffState(model);

                    var newDirection = model.GetDirection(localTime);

                    SetDirection(newDirection, localTime);

                    var attack = model.GetNextAnimation(localTime);

                    if (attack != null)
                    {
                        ShowAttackAnimation(attack);
                    }

                    var healTime = model.GetNextHeal(localTime);
                    // GetNextHeal returning float.MaxValue means no heal is pending.
                    if (healTime < float.MaxValue)
                    {
                        Heal(healTime);
                    }
                    

                    // Idle or walk is chosen by whether the transform moved since the previous
                    // drawn frame; both animations are timed from BirthTime.
                    if (lastFramePosition == transform.position)
                    {
                        ShowIdleAnimation(model.BirthTime);
                    }
                    else
                    {
                        ShowWalkAnimation(model.BirthTime);
                    }
                    
                    SetFrame(localTime);
                    lastFramePosition = transform.position;
                }
                else
                {
                    Born(model.BirthTime);
                }
            }
        }
    }

    protected virtual bool ShowBirthAnimation(float localTime, float birthTime)
    {
        return (localTime > birthTime);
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
        // Converts the model angle to a direction vector and turns the body to face it, with
        // Vector3.back as the up axis.
        var direction = Utils2d.CalculateDirectionByAngle(angle);
        body.transform.rotation = Quaternion.LookRotation(direction, Vector3.back);
    }

    protected virtual void SetFrame(float localTime)
    {
    }
}
