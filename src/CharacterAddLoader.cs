using UnityEngine;

/// <summary>
/// Animated extra on a dialog character's portrait (made from GUI/CharAdd/CharAdd + character id);
/// it plays when the phrase or the dialog closes.
/// </summary>
public class CharacterAddLoader : MonoBehaviour
{
    [SerializeField] private Animator animator;

    public void Animate()
    {
        animator.SetTrigger("Animate");
    }
}
