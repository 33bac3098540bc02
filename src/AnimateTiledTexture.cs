/*
 * Plays a sprite-sheet animation on this object's shared material. Start sets the texture scale to
 * one cell of a columns by rows grid. A coroutine then moves the main texture offset to the next
 * cell every 1/framesPerSecond seconds and wraps after rows times columns cells.
 */
using System.Collections;
using UnityEngine;

public class AnimateTiledTexture : MonoBehaviour
{
    public int columns = 2;
    public int rows = 2;
    public float framesPerSecond = 10f;

    private int _index;
    private Renderer _cachedRenderer;

    // Use this for initialization
    void Start()
    {
        _cachedRenderer = GetComponent<Renderer>();
        StartCoroutine(updateTiling());
        // Each cell covers 1/columns by 1/rows of the texture, so 4 columns and 2 rows give a
        // scale of (0.25, 0.5).
        Vector2 size = new Vector2(1f / columns, 1f / rows);
        _cachedRenderer.sharedMaterial.SetTextureScale("_MainTex", size);
    }
	
    private IEnumerator updateTiling()
    {
        while (true)
        {
            // The index is advanced before it is used, so the first cell shown is index 1, and
            // index 0 appears only after a wrap.
            _index++;
            if (_index >= rows * columns)
                _index = 0;
		
            // Index 1 of a 2 by 2 grid gives an offset of (0.5, 0.5).
            Vector2 offset = new Vector2((float)_index / columns - (_index / columns), 1f - (float)(_index / columns + 1) / rows);
		
            _cachedRenderer.sharedMaterial.SetTextureOffset("_MainTex", offset);
		
            // At 10 frames per second each cell stays 0.1 s; a framesPerSecond of zero makes the
            // wait infinite.
            yield return new WaitForSeconds(1f / framesPerSecond);
        }
    }
}
