using UnityEngine;

/// <summary>
/// A unit view whose 2D animation can be tinted for a while (hit blinks).
/// </summary>
public interface IAnimator2D
{
    /// <summary>
    /// Tints the animation with the colour from level time start to finish.
    /// </summary>
    void ChangeColor(Color transformColor, float start, float finish);
}
