/*
 * Chest-opening scene GUI. On start it builds the chest from the first Chest or ChestView entry of
 * the shared Main.Instance.ChestDropList and removes that entry; after that, each screen tap
 * reveals the next drop. _tapCounter indexes the remaining list, and a tap past its end closes the
 * GUI and loads the map scene. A Chest entry among the drops cuts the list down to that chest and
 * what follows, then reloads the chest scene, which starts the cycle again with it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI.Tutorial;

namespace UI
{
    public class ChestGUIManager : BaseGUIManager
    {
		[SerializeField]protected Button TapButton;
        [SerializeField]protected GameObject ChestHolder;
        [SerializeField]protected GameObject SceneScaler;
        [SerializeField]protected Animator CanvasAnimator;
        [SerializeField]protected Animator OpenAnimator;
        [SerializeField]protected SpriteRenderer DropSprite;
        [SerializeField]protected GameObject DropCounter;
        [SerializeField]protected GameObject ItemTitle;
        [SerializeField]protected GameObject ItemQuantity;
        [SerializeField]protected GameObject YelloweFragmentProgress;
        [SerializeField]protected RectTransform MaskProgress;
        [SerializeField]protected GameObject GreenFragmentProgress;

        /// <summary>
        /// Taps so far; the drop shown on tap n is ChestDropList[n - 1].
        /// </summary>
        private int _tapCounter;
        private const string OpenChestStateName = "open";
        private const string OpenStateName = "chest_open";
        private const string ChestObjectName = "chest_prefab";
        private const int MaskProgressWidth = 600;
        private int chestId;

        /// <summary>
        /// Reads the shared list on Main.Instance, so edits here carry over to the next chest scene
        /// load.
        /// </summary>
        private List<IResourceItem> ChestDropList {get{return Main.Instance.ChestDropList;}}
        private PlayerModel Player {get{return Main.Instance.player.Model;}}
        
        //OVVERIDED
        protected override void Awake()
        {
            DebugLogger.StartTracking("Chest");
            base.Awake();
        }
        
        private void OnDestroy()
        {
            DebugLogger.FinishTracking("Chest");
        }

        protected override void Start ()
        {
            base.Start();
            _tapCounter = 0;
            DropCounter.SetActive(false);
			ItemQuantity.SetActive(false);
            ItemTitle.SetActive(false);
			YelloweFragmentProgress.SetActive(false);
			GreenFragmentProgress.SetActive(false);
            OpenAnimator.gameObject.SetActive(false);
            // With no chest entry, FirstOrDefault gives null; CreateChest then returns early and
            // Remove finds nothing.
            var chestItem = ChestDropList.FirstOrDefault(item=>item.ResourceType == ResourceType.ChestView || item.ResourceType == ResourceType.Chest);
            CreateChest(chestItem);
            ChestDropList.Remove(chestItem);

            // Scale is the screen aspect ratio divided by 1.7791667, so a screen at that ratio
            // gets 1; e.g. 1280x720 gives 1.7778 / 1.7791667 ≈ 0.999.
            float ratio = (float)Screen.width / (float)Screen.height;
            float scaler = ratio / 1.7791667f;
            SceneScaler.transform.localScale = new Vector3(scaler, scaler, 1);

			TapButton.onClick.AddListener(OnTapScreen);
        }

        private void OnTapScreen()
        {
            SoundView.Instance.ButtonClick();
            _tapCounter++;
            // Example: with 3 drops, taps 1 to 3 show indexes 0 to 2 and tap 4 leaves. If the GUI
            // is locked, the counter stays past the end, so the next tap tries to leave again.
            if (_tapCounter > ChestDropList.Count)
            {
                if(IteractionLocked)
                    return;

                DropCounter.SetActive(false);
                OnClose += Main.Instance.LoadMapScene;
                PlayCloseAnim();
                return;
            }

            var drop = ChestDropList[_tapCounter -1];

            if (drop.ResourceType == ResourceType.Chest)
            {
                // The chest and every drop after it are copied out first, because ChestDropList is
                // the very list being cleared; the reloaded scene then takes this chest as its
                // first Chest entry.
                var newChestList = new List<IResourceItem>();

                for (int i = _tapCounter-1; i < ChestDropList.Count; i++)
                {
                    newChestList.Add(ChestDropList[i]);
                }

                Main.Instance.ChestDropList.Clear();
                Main.Instance.ChestDropList.AddRange(newChestList);
                DropCounter.SetActive(false);
                OnClose += () => Main.Instance.TryLoadChestScene(true);
                PlayCloseAnim();
                //OPEN NEXT CHEST
            }
            else
            {
                var sprite = drop.Sprite;
                // A drop without a sprite is skipped by recursing into the next tap, which
                // advances the counter; if none of the rest has a sprite, the recursion ends in
                // the leave branch.
                if (sprite == null)
                {
                    OnTapScreen();
                    return;
                }

                var dropSprite = sprite;

                DropSprite.sprite = dropSprite;
                var chestAnimator = ChestHolder.GetComponentInChildren<Animator>();
                // Chest type 8 is opened through the Open trigger; any other chest jumps straight
                // to the open state.
                if (chestId == 8)
                    chestAnimator.SetTrigger("Open");
                else
                    chestAnimator.Play(OpenChestStateName);
                OpenAnimator.Play(OpenStateName);
                CanvasAnimator.Play(OpenStateName);
    
                var differentDropCount = 0;
                // Counts later entries that have no sprite, leaving out ChestView entries; the
                // counter badge shows only when this count is above zero.
                for (int i = _tapCounter; i < ChestDropList.Count; i++)
                {
                    if (!ChestDropList[i].Sprite && ChestDropList[i].ResourceType != ResourceType.ChestView)
                    {
                        differentDropCount++;
                    }
                }

                DropCounter.SetActive(differentDropCount > 0);
                DropCounter.GetComponentInChildren<Text>().text = differentDropCount.ToString();
                ItemTitle.SetActive(true);
                ItemTitle.GetComponentInChildren<Text>().text = drop.Title;
                ItemQuantity.SetActive(true);
                ItemQuantity.GetComponentInChildren<Text>().text = string.Format("+{0}", drop.Quantity);
               
                if (drop.ResourceType == ResourceType.Fragment)
                {
                    ItemTitle.GetComponentInChildren<Text>().text = drop.Title;
                    // Indexes fragmentDict by the drop's TypeId, so the player needs an entry for
                    // it or the lookup throws.
                    var fragmentCount = Player.fragmentDict[drop.TypeId];
                    var maxCount = 0;

                    foreach(var towerKey in Player.GetUpdateTowerList())
                    {
                        var tower = TowerTypeData.itemDic[towerKey];
                        foreach(var fragment in tower.technologyPrice.Fragment)
                        {
                            if (fragment.TypeId == drop.TypeId)
                            {
                                maxCount = fragment.Quantity;
                                break;     
                            }
                        }

                        if (maxCount > 0)
                            break;
                    }
				}
                else if (drop.ResourceType == ResourceType.Resource)
                {
                    ItemTitle.GetComponentInChildren<Text>().text = drop.Title;
                }
            }
        }

        private void CreateChest(IResourceItem dropItem)
        {
            if (dropItem == null)
                return;

            chestId = dropItem.TypeId;

            // A missing prefab is asserted and replaced by Chest/chest1.
            var prefabChest = Main.Instance.Prefabs.GetChest(dropItem.PrefabPath);
            Debug.AssertFormat(prefabChest != null, "Can't find chest prefab: {0}", dropItem.PrefabPath);

            if (prefabChest == null)
            {
                prefabChest = Main.Instance.Prefabs.GetChest("Chest/chest1");
            }

            OpenAnimator.gameObject.SetActive(false);
            // The previous chest is found by its fixed name and destroyed; the new instance takes
            // that name so the next call finds it. OpenAnimator stays inactive during the swap.
            var currentChest = ChestHolder.transform.Find(ChestObjectName);
            if (currentChest != null)
            {
                Destroy(currentChest.gameObject);
            }


            var chest = Instantiate(prefabChest, ChestHolder.transform);
            chest.name = ChestObjectName;
            OpenAnimator.gameObject.SetActive(true);
        }
    }
}
