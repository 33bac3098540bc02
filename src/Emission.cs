/*
 * Raises the Image's shader "_Emission" value while the component is enabled. Enabling swaps in a
 * fresh copy of the pattern material starting at 1, Update pushes the value up to a cap, and
 * disabling puts back the material the Image had at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class Emission : MonoBehaviour {
    [SerializeField]
    private Material paternMaterial = null;
    private Material spriteMaterial = null;
    [SerializeField]
    private float emission = 0;
    private Material defaultMaterial = null;
    private float delta = 0.5f;
    private float target = 1.3f;

    private void Awake() {
        defaultMaterial = GetComponent<Image>().material;
        // The component starts switched off, so the glow runs only while something enables it.
        enabled = false;
    }

    private void Update() {
        // From 1 with a step of 0.5, the first frame gives 1.5, which the clamp below cuts to 1.3,
        // where it then stays.
        emission += delta;

        if(emission >= target) {
            emission = target;
        }

        spriteMaterial.SetFloat("_Emission", emission);
    }

    private void OnEnable() {
        Material material = new Material(paternMaterial);
        GetComponent<Image>().material = material;
        spriteMaterial = material;

        emission = 1;
        spriteMaterial.SetFloat("_Emission", emission);
    }

    private void OnDisable() {
        Material material = defaultMaterial;
        GetComponent<Image>().material = material;
        spriteMaterial = material;

        emission = 1;
        spriteMaterial.SetFloat("_Emission", emission);
    }
}
