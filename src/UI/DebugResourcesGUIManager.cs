/*
 * Debug screen for reading and editing the player's currency and fragment totals. Start fills the
 * summary texts and builds one grid row per known currency and fragment type. Every row gets
 * LoadCurrentMoneyInfo as its callback, so adding an amount refreshes the summary texts and every
 * NavigationPanelGUI in the scene. There is also a button that clears the saved model and one that
 * unloads the debug scene.
 */
using System.Text;
using UI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UI
{
    public class DebugResourcesGUIManager : MonoBehaviour
    {
        [SerializeField]
        Button clearPrefsBtn;
        [SerializeField]
        Transform currencyGridTransform;
        [SerializeField]
        Transform fragmentGridTransform;
        [SerializeField]
        Button closeBtn;
        [SerializeField]
        Text currencyCount;
        [SerializeField]
        Text fragmentCount;

        protected void Start()
        {
            LoadCurrentMoneyInfo();
            LoadGrids();
            clearPrefsBtn.onClick.AddListener(() =>
            {
                // Clears the model in memory only; the log message notes that a restart is needed.
                Main.Instance.player.Model.Clear();
                Debug.Log("Данные очищены но нужно перезапустить игру");
            });
            closeBtn.onClick.AddListener(() =>
            {
                // Unloads by scene name, so the scene must be loaded under "DebugResourcesScene".
                SceneManager.UnloadSceneAsync("DebugResourcesScene");
            });
        }

        /// <summary>
        /// Builds a new row from the same prefab for each entry of CurrencyTypeData.itemDic and
        /// FragmentTypeData.FragmentTypeDic. Rows are parented with worldPositionStays false so
        /// they take the grid's layout, and each grid's ScrollRect is then scrolled to the top with
        /// normalizedPosition (0, 1). Calling this again adds a duplicate set of rows.
        /// </summary>
        public void LoadGrids()
        {
            foreach (var item in CurrencyTypeData.itemDic.Values)
            {
                var resourceItem = Instantiate(Main.Instance.Prefabs.GetGui("GUI/DebugResourcesGUIItem")).GetComponent<DebugResourcesGUlItem>();
                resourceItem.Load(item, LoadCurrentMoneyInfo);
                resourceItem.transform.SetParent(currencyGridTransform, false);
            }

            currencyGridTransform.parent.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);

            foreach (var item in FragmentTypeData.FragmentTypeDic.Values)
            {
                var resourceItem = Instantiate(Main.Instance.Prefabs.GetGui("GUI/DebugResourcesGUIItem")).GetComponent<DebugResourcesGUlItem>();
                resourceItem.Load(item, LoadCurrentMoneyInfo);
                resourceItem.transform.SetParent(fragmentGridTransform, false);
            }

            fragmentGridTransform.parent.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
        }
        private void LoadCurrentMoneyInfo()
        {
            LoadCurrency();
            LoadFragment();
            foreach (var item in FindObjectsOfType<NavigationPanelGUI>())
            {
                item.Load();
            }
        }
        /// <summary>
        /// Builds text such as "title: 10, " for each currency with a positive count, keeping the
        /// trailing separator. The dictionary indexer throws for an id that
        /// CurrencyTypeData.itemDic lacks; LoadFragment skips such ids instead.
        /// </summary>
        private void LoadCurrency()
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var item in Main.Instance.player.Model.currencyDict)
            {
                var currencyTypeData = CurrencyTypeData.itemDic[item.Key];
                var count = item.Value;
                if (count > 0)
                {
                    stringBuilder.Append($"{currencyTypeData.title}: {count}, ");
                }
            }
            currencyCount.text = stringBuilder.ToString();
        }
        private void LoadFragment()
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var item in Main.Instance.player.Model.fragmentDict)
            {
                if (!FragmentTypeData.FragmentTypeDic.ContainsKey(item.Key))
                {
                    continue;
                }
                var fragmentTypeData = FragmentTypeData.FragmentTypeDic[item.Key];
                var count = item.Value;
                if (count > 0)
                {
                    stringBuilder.Append($"{fragmentTypeData.title}: {count}, ");
                }
            }
            fragmentCount.text = stringBuilder.ToString();
        }
    }
}
