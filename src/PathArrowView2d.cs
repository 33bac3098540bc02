/*
 * Creates the path highlight view. It instantiates the common "HighLightWay" prefab, takes its
 * PathArrowView2d component, parents it under the path layer and stores the level view on it.
 */
using System;
using UnityEngine;

public class PathArrowView2d : MonoBehaviour
{
    public GameObject body;

    protected LevelView levelView;

    public static PathArrowView2d Create( LevelView levelView )
    {
        var template = "HighLightWay";

        var obj = UnityEngine.Object.Instantiate( Main.Instance.Prefabs.GetCommon( template ) );
        // Debug.AssertFormat only logs the message and doesn't stop execution.
        Debug.AssertFormat( obj != null, "create PathArrowView2d {0} == null", template );

        PathArrowView2d view = obj.GetComponent<PathArrowView2d>();
        // SetParent keeps the world position by default.
        obj.transform.SetParent( levelView.Layers.path.transform );
        view.levelView = levelView;
        return view;
    }
}
