/*
 * Holds the scene parts BonusView hit-tests, labels and animates for one chest.
 */
using UnityEngine;

public class ChestView : MonoBehaviour
{
    public GameObject cube;
    public TextMesh title;
    public Collider thisCollider;
    public Animator animator;
}
