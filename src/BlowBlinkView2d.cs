/*
 * Tints the target unit with blinkColor once per start time, then hides its own body. This happens
 * only if the target's view implements IAnimator2D.
 */
using System;
using UnityEngine;

public class BlowBlinkView2d : BlowView
{
    public Color blinkColor;
    public float blinkDelay;

    private UnitAnimator targetAnimator2D;
    private float blinked;

    protected override void SetFrame( float localTime )
    {
        // Start times within 0.001 of the last one are treated as already blinked.
        if( Math.Abs( started - blinked ) < 0.001f )
            return;

        blinked = started;

        // change color
        var animu = levelView.Layers.GetUnitView( targetId ) as IAnimator2D;
        if( animu != null )
            animu.ChangeColor( blinkColor, started, started + blinkDelay / 0.1f );

        this.body.SetActive( false );
    }
}
