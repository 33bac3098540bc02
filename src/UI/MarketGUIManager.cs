/*
 * Builds the market screen from the non-ability buffs, split into pages of six. Start loads the
 * data and fills the first page, and wires the page scroll only when there is more than one page.
 * A scroll instantiates the next page behind the current one, fills it and plays the slide
 * animations. OnScrollAnimFinish, relayed through the page, then swaps the pages. The items
 * dictionary holds the items of the page loaded most recently, and SelectedItem is shared with the
 * items and the buy panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UI.Tutorial;


namespace UI
{
	public class MarketGUIManager : BaseGUIManager
	{
		const int MAX_ITEM_COUNT_ON_PAGE = 6;
		[SerializeField]
		MarketGUIPage currentPage;
		[SerializeField]
		PageScroll pageScroll;
		[SerializeField]
		Transform scrollBar;
		[SerializeField]
		MarketGUIPanel buyPanel;
		Trader trader;
		MarketGUIPage nextPage;
		/// <summary>
		/// Keyed by buff id and cleared on every page load, so it only holds the page filled most
		/// recently.
		/// </summary>
		Dictionary<int, MarketGUIItem> items = new Dictionary<int, MarketGUIItem>();
		List<List<BuffTypeData>> pageDataList = new List<List<BuffTypeData>>();
		/// <summary>
		/// World corners of the current page, four entries as GetWorldCorners requires; refreshed
		/// each time the screen opens.
		/// </summary>
		Vector3[] pageRect = new Vector3[4];
		int currentPageId;
		int nextPageId;

		public Vector3[] PageRect { get { return pageRect; } }
		public Trader Trader { get { return trader; } }
		public MarketGUIPanel BuyPanel { get { return buyPanel; } }
		public MarketGUIItem SelectedItem { get; set; }
		public Dictionary<int, MarketGUIItem> Items { get { return items; } }

		protected override void Awake()
		{
			DebugLogger.StartTracking("Market");
			base.Awake();
			// The trader comes from a prefab spawned under the child named Char.
			trader = Instantiate(Main.Instance.Prefabs.GetGui("GUI/MarketTrader"), transform.Find("Char")).GetComponentInChildren<Trader>();
		}
		void OnDestroy()
		{
			DebugLogger.FinishTracking("Market");
		}
		protected override void Start()
		{
			base.Start();
			// Corners are captured on open, and then every current item starts its fade from them.
			OnOpen += () =>
			{
				currentPage.RectTransform.GetWorldCorners(pageRect);
				foreach (var item in items.Values)
				{
					item.OnOpen(pageRect);
				}
			};
			LoadData();
			// With no sellable buffs nothing is loaded, and the log send and the tutorial start
			// below are skipped as well.
			if (pageDataList.Count == 0)
			{
				return;
			}
			else if (pageDataList.Count == 1)
			{
				// A single page needs neither the alpha fade nor the page scroll.
				LoadItems(pageDataList[0], currentPage.RectTransform, false);
			}
			else
			{
				LoadItems(pageDataList[0], currentPage.RectTransform, true);
				LoadPageScroll();
			}
			Main.Instance.LogManager.SendToServer();
			ScenarioFactory.TryStart(this);
		}
		void LoadPageScroll()
		{
			pageScroll.Load(scrollBar, Enumerable.Range(0, pageDataList.Count).ToList(), currentPageId);
			// Disabling the scroll blocks another swipe until OnScrollAnimFinish turns it back on.
			pageScroll.onScroll = (nextPageId) =>
			{
				pageScroll.enabled = false;
				nextPage = Instantiate(Main.Instance.Prefabs.GetGui("GUI/MarketGUIPage")).GetComponent<MarketGUIPage>();
				nextPage.Load(this);
				nextPage.transform.SetParent(currentPage.transform.parent, false);
				// As the first sibling, the new page is drawn beneath the current page during the
				// slide.
				nextPage.transform.SetAsFirstSibling();
				HideAllOpenedPanel();
				LoadItems(pageDataList[nextPageId], nextPage.RectTransform, true);
				// A higher page id slides both pages to the left and a lower one to the right;
				// going from page 0 to page 1 fires ToLeftOut and ToLeftIn.
				if (nextPageId > currentPageId)
				{
					currentPage.Animator.SetTrigger("ToLeftOut");
					nextPage.Animator.SetTrigger("ToLeftIn");
				}
				else
				{
					currentPage.Animator.SetTrigger("ToRightOut");
					nextPage.Animator.SetTrigger("ToRightIn");
				}
				this.nextPageId = nextPageId;
				return true;
			};
		}
		/// <summary>
		/// Reached through MarketGUIPage.OnScrollAnimFinish. The outgoing page is destroyed and the
		/// page loaded by the scroll becomes current.
		/// </summary>
		public void OnScrollAnimFinish()
		{
			currentPageId = nextPageId;
			Destroy(currentPage.gameObject);
			currentPage = nextPage;
			pageScroll.enabled = true;
		}
		public override void UpdateView()
		{
			base.UpdateView();
			foreach (var item in items.Values)
			{
				item.UpdateView();
			}
		}

		void LoadData()
		{
			// Each buff at index i is grouped by i / 6, so the eighth buff (index 7) lands on page
			// 1. The order follows the dictionary's enumeration.
			pageDataList =
				BuffTypeData.itemDic.Values.Where(item => !item.IsAbility).Select((x, i) => new { Index = i, Value = x }).GroupBy(x => x.Index / MAX_ITEM_COUNT_ON_PAGE).Select(x => x.Select(v => v.Value).ToList()).ToList();
		}

		void LoadItems(List<BuffTypeData> dataList, RectTransform parent, bool needAlphaAnimate)
		{
			items.Clear();
			foreach (var data in dataList)
			{
				var item = MarketGUIItem.Create(parent, needAlphaAnimate);
				items.Add(data.id, item);
				item.Load(data, this);
				// Items created while the screen is already open, as after a scroll, start their
				// fade here instead of waiting for the open handler.
				if (IsOpened)
				{
					item.OnOpen(pageRect);
				}
			}
		}
	}
}
