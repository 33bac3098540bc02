/*
 * Builds one enemy entry for the start-level panel from a prefab. It shows the enemy's big icon
 * over a rank-based background and opens the enemy info panel when clicked.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System.Collections.Generic;

namespace UI
{
    public class StartLevelEnemyItem : MonoBehaviour
    {
        #region Private Data

        [SerializeField] 
        private Image bg;

        [SerializeField] 
        private Image icon;
        
        [SerializeField]
        private List<Sprite> bgSpriteList;

        [SerializeField]
        private Button button;

        #endregion

        #region Operation
        
        public static StartLevelEnemyItem Create()
        {
            var cogGo = Instantiate(Main.Instance.Prefabs.GetGui("GUI/StartLevelEnemyItem"));
            return cogGo.GetComponent<StartLevelEnemyItem>();
        }

        public void Load(EnemyTypeData data, StartLevelPanel panel, BaseGUIManager manager)
        {
            icon.sprite = EnemyIconLoader.GetSprite(data.rootId, EnemyIconLoader.Type.big);
            icon.SetNativeSize();

            // Rank 0 and rank 1 both use the first background. Rank r uses index r - 1 while it
            // exists, else the last sprite, so with three sprites rank 5 gets the third.
            if (data.rank == 0)
                bg.sprite = bgSpriteList[0];
            else if(bgSpriteList.Count > data.rank - 1)
                bg.sprite = bgSpriteList[data.rank - 1];
            else
                bg.sprite = bgSpriteList.Last();
            
            
            bg.SetNativeSize();
            
            // Captures the enemy id, so the click opens that enemy's info panel.
            button.onClick.AddListener(() =>
            {
                manager.OpenEnemyInfoPanel(data.id);
            });
        }

        #endregion
    }
}
