/*
 * Animates a grid sprite sheet on this object's renderer. Start applies the serialized sorting
 * layer and order and sets the texture scale to one cell. A coroutine then steps the main texture
 * offset one cell every 1/framesPerSecond seconds and wraps after rows times columns cells.
 */
using System.Collections;
using UnityEngine;

namespace Game.Components
{
    public class AnimateTiledTexture : MonoBehaviour
    {
        /// <summary>
        /// Copied to the renderer's sortingLayerName once, in Start.
        /// </summary>
        public string sortedLayer;
        public int sortedOrder;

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
            _cachedRenderer.sortingLayerName = sortedLayer;
            _cachedRenderer.sortingOrder = sortedOrder;

            // With 3 columns and 2 rows each cell is a third of the texture wide and half of it
            // high.
            Vector2 size = new Vector2(1f / columns, 1f / rows);
            _cachedRenderer.material.SetTextureScale("_MainTex", size);
        }

        private IEnumerator updateTiling()
        {
            while (true)
            {
                // Incremented before use, so the first cell drawn is index 1.
                _index++;
                if (_index >= rows*columns)
                    _index = 0;
		
                // x is the fractional column and y counts down from the top; with 2 columns and 2
                // rows, index 3 gives (0.5, 0).
                Vector2 offset = new Vector2((float)_index / columns - (_index / columns), 1f - (float)(_index / columns + 1) / rows);
		
                _cachedRenderer.sharedMaterial.SetTextureOffset("_MainTex", offset);
		
                // framesPerSecond is read again on every pass, so a change takes effect from the
                // next cell.
                yield return new WaitForSeconds(1f / framesPerSecond);
            }
        }
    }
}
