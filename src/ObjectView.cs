/*
 * Spawns one level decoration from a common prefab under the object layer and places it with
 * FromModel. When it has a SpriteRenderer, it also sets the level sprite, draw order and
 * mirroring.
 */
using UnityEngine;

public class ObjectView : MonoBehaviour
{
    public static ObjectView Create(LevelView levelView, LevelData.ObjectData data, int index)
    {
        GameObject go = Instantiate(Main.Instance.Prefabs.GetCommon("Object"));
        go.transform.SetParent(levelView.Layers.objects.transform);
        ObjectView view = go.GetComponent<ObjectView>();

        view.transform.localPosition = levelView.FromModel(new Vector3(data.x, data.y));
        var renderer = go.GetComponent<SpriteRenderer>();
        if (renderer != null)
        {
            renderer.sprite = Main.Instance.Sprites.GetLevelSprite("object" + data.assetId);
            renderer.sortingOrder = index;
            renderer.flipX = data.reflected;

            // Shifts the object by the sprite's pivot in pixels, at 100 per unit: a pivot of (50,
            // 20) moves it by (0.5, 0.2).
            Vector3 localPos = view.transform.localPosition;
            localPos.x += renderer.sprite.pivot.x / 100.0f;
            localPos.y += renderer.sprite.pivot.y / 100.0f;
            view.transform.localPosition = localPos;
        }

        return view;
    }
}
