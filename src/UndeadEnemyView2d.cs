/*
 * Plays the preBirth pre-action from the birth time. When the returned time is at or past the
 * birth time, the animator object is switched on and the method returns true.
 */
using UnityEngine;

public class UndeadEnemyView2d : EnemyView2d
{
    protected override bool ShowBirthAnimation( float localTime, float birthTime )
    {
        var timeBirth = Animator2D.PlayPreAction( UnitAnimator.State.preBirth, birthTime );
        if( timeBirth >= birthTime )
        {
            Animator2D.gameObject.SetActive( true );
            return true;
        }

        // Otherwise it returns false only while the returned time is after localTime, and true
        // once localTime reaches it.
        if( timeBirth > localTime )
        return false;

        return true;
    }
}
