/*
 * Shows one of several stage objects under a tower.
 */
using UnityEngine;

public class TowerStageView: MonoBehaviour
{
    [SerializeField]
    System.Collections.Generic.List<GameObject> viewList;

    public static TowerStageView Create(Transform parent)
    {
        var result = Object.Instantiate(Main.Instance.Prefabs.GetCommon("TowerStageView").GetComponent<TowerStageView>());
        result.transform.SetParent(parent, true);
        result.transform.localPosition = Vector3.zero;
        return result;
    }

    public void DrawState(int phase)
    {
        for (var i = 0; i < this.viewList.Count; ++i)
        {
            this.viewList[i].SetActive(false);
        }
        // Phase is 1-based: phase 1 shows viewList[0], and a phase past the end leaves them all
        // hidden.
        if (phase - 1 >= this.viewList.Count)
        {
            return;
        }
        this.viewList[phase - 1].SetActive(true);
    }
}
