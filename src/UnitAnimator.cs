/*
 * Maps unit states and facing angles to clip names on a MovieClipController. An angle is rounded
 * to one of (flashDirectionAmount − 1) × 2 steps. Steps outside the stored range set FlipX and use
 * a mirrored stored index, and GetName appends that index to each state's tag. PlayPreAction
 * places a clip so it ends at a given time, and PlayRotateAndBack schedules directional idle
 * frames around an attack.
 */
using UnityEngine;
using Garmerel.Uniswf;

public class UnitAnimator : MovieClipController
{
    /// <summary>
    /// Tag prefixes: GetName appends the facing index, so idle at index 3 becomes "idle3".
    /// </summary>
    public const string PRE_BIRTH_ANIM_TAG  = "pre_birth";

    public const string IDLE_ANIM_TAG       = "idle";
    public const string IDLE_ANIM_TAG_0     = "idle0";

    public const string WALK_ANIM_TAG       = "walk";

    public const string ATTACK_ANIM_TAG     = "attack";
    public const string ATTACK_ANIM_TAG_0   = "attack0";
    public const string PRE_ATTACK_ANIM_TAG = "pre_attack";

    public const string ATTACK2_ANIM_TAG     = "attackb";
    public const string PRE_ATTACK2_ANIM_TAG = "pre_attackb";

    public const string ATTACK3_ANIM_TAG     = "attackc";
    public const string PRE_ATTACK3_ANIM_TAG = "pre_attackc";

    public const string ATTACK4_ANIM_TAG     = "attackd";
    public const string PRE_ATTACK4_ANIM_TAG = "pre_attackd";

    public const string ATTACK5_ANIM_TAG     = "attacke";
    public const string PRE_ATTACK5_ANIM_TAG = "pre_attacke";

    /// <summary>
    /// Facing step from SetDirection; values from 0 to below flashDirectionAmount use stored clips
    /// directly.
    /// </summary>
    private int _direction;

    [SerializeField]
    private int flashDirectionAmount = 7;

    public int FlashDirection
    {
        get
        {
            if (!IsReflected)
                return _direction;

            // With 7 stored directions, count is 12, so direction 8 maps to clip 4 drawn flipped.
            // SetDirection stores -1 as 11, which maps to clip 1.
            var count = flashDirectionAmount > 1 ? (flashDirectionAmount - 1) * 2 : flashDirectionAmount;
            var result = count - _direction;

            return result;
        }
    }

    public string GetName(State anim)
    {
        switch (anim)
        {
            case State.attack:
                return ATTACK_ANIM_TAG + FlashDirection;

            case State.preAttack:
                return PRE_ATTACK_ANIM_TAG + FlashDirection;

            case State.attack2:
                return ATTACK2_ANIM_TAG + FlashDirection;

            case State.preAttack2:
                return PRE_ATTACK2_ANIM_TAG + FlashDirection;

            case State.attack3:
                return ATTACK3_ANIM_TAG + FlashDirection;

            case State.preAttack3:
                return PRE_ATTACK3_ANIM_TAG + FlashDirection;

            case State.attack4:
                return ATTACK4_ANIM_TAG + FlashDirection;

            case State.preAttack4:
                return PRE_ATTACK4_ANIM_TAG + FlashDirection;

            case State.attack5:
                return ATTACK5_ANIM_TAG + FlashDirection;

            case State.preAttack5:
                return PRE_ATTACK5_ANIM_TAG + FlashDirection;

            case State.walk:
                return WALK_ANIM_TAG + FlashDirection;

            case State.idle:
                return IDLE_ANIM_TAG + FlashDirection;

            case State.preBirth:
                return PRE_BIRTH_ANIM_TAG + FlashDirection;

            // The nothing state and any other value use the idle clip.
            default:
                return IDLE_ANIM_TAG + FlashDirection;
        }
    }

    private bool IsReflected
    {
        get { return !(_direction >= 0 && _direction < flashDirectionAmount); }
    }


    public float PlayPreAction(State actionState, float localTime)
    {
        if (!IsReady)
            return 0;

        var action = GetName(actionState);
        var len = GetLength(action);
        // Started len before localTime so it ends when the main action begins; a pre-attack of
        // length 2 for an attack at 10 runs from 8.
        return Play(action, false, localTime - len);
    }

    public float PlayAction(State actionState, bool loop, float localTime)
    {
        if (!IsReady)
            return 0;

        var action = GetName(actionState);
        return Play(action, loop, localTime);
    }

    public void SetDirection(float angle)
    {
        if (!IsReady)
            return;

        // count is the number of facing steps around the circle, each 360 divided by count degrees
        // wide.
        var count = flashDirectionAmount > 1 ? (flashDirectionAmount - 1) * 2 : flashDirectionAmount;
        // An angle of 90 gives 3. Negative results wrap into range, so -30 gives -1 and then 11.
        var tmpDir = Mathf.RoundToInt(angle * count / 360.0f);
        if (tmpDir < 0)
            tmpDir = ((tmpDir % count) + count) % count;

        // An unchanged step leaves FlipX untouched.
        if (_direction == tmpDir)
            return;

        _direction = tmpDir;

        FlipX = IsReflected;
    }

    public float PlayRotateAndBack(float localTime, float zeroWait)
    {
        // The current clip index sets how many idle frames the turn takes.
        var count = FlashDirection;
        var dStep = GetLength(IDLE_ANIM_TAG_0);

        var time1 = localTime;
        var attackLen = PlayAction(State.attack, false, localTime);
        var time2 = localTime + attackLen;

        time1 -= dStep * 5;

        // Frames are scheduled backwards from five steps before the attack. With index 3, step 1
        // and the attack at 100, idle3 starts at 94 and idle0 at 91.
        for (int i = count; i >= 0; --i)
        {
            time1 -= dStep;
            var animName = IDLE_ANIM_TAG + i;
            Play(animName, false, time1);
        }

        // The returned time is zeroWait plus ten steps before the first turn frame, giving 91 −
        // zeroWait − 10 in that example.
        float result = time1 - zeroWait - dStep * 10;

        time1 = time2;
        // After the attack ends, the frames run from the current index back to idle0, one step
        // apart.
        for (int i = count; i >= 0; --i)
        {
            var animName = IDLE_ANIM_TAG + i;
            Play(animName, false, time1);
            time1 += dStep;
        }

        SortAction();

        return result;
    }

    public enum State
    {
        nothing,
        idle,
        walk,
        attack,
        preAttack,
        attack2,
        preAttack2,
        attack3,
        preAttack3,
        attack4,
        preAttack4,
        attack5,
        preAttack5,
        preBirth
    }

}
