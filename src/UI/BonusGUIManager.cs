/*
 * Drives the daily bonus window: it fills the day slots found under a parent transform from the
 * bonus data, shows either a claim button or a countdown for the player's current day, and hands
 * out that day's drop on click. Awake collects the slots, then Load resets the player's bonus
 * state if needed and redraws the slots and panel. A claim applies the drop and advances the day,
 * then either redraws the window or closes it and loads the chest scene with the drop. Past day 14
 * the window also opens a chest bonus panel when shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UI.Tutorial;

namespace UI 
{
  public class BonusGUIManager : BaseGUIManager
  {
    private const string YELLOW_HEX = "#FCDA39FF";

    [SerializeField]
    private Transform itemParentTransform;

    [SerializeField]
    private Text leftedDays;

    [SerializeField]
    private Text timeToNext;

    [SerializeField]
    private Button getBtn;

    public Button GetBtn { get { return this.getBtn; } }

    private PlayerController player;

    private List<BonusGUIItem> itemList = new List<BonusGUIItem>();

    private BonusGUIItem currentItem;

    protected override void Awake()
    {
      DebugLogger.StartTracking("Bonus");
      base.Awake();
      // The slots must be collected before Load, because LoadItems and LoadPanel index and search
      // this list.
      this.itemList.AddRange(itemParentTransform.GetComponentsInChildren<BonusGUIItem>());
      this.player = Main.Instance.player;
      this.Load();
    }

    private void OnDestroy()
    {
      DebugLogger.FinishTracking("Bonus");
    }


    protected override void Start()
    {
      base.Start();

      Main.Instance.LogManager.SendToServer();
      ScenarioFactory.TryStart(this);
    }

    public void Load()
    {
      // The handler is added to OnOpen, so the chest panel appears when the window opens, not
      // during Load.
      if(player.Model.dailyBonus.day > 14)
      {
        //открываем сундук
        OnOpen += () =>
        {
          OpenChestBonusPanel();
        };
      }
      player.TryResetDailyBonus();
      this.LoadItems();
      this.LoadPanel();
    }

    private void LoadItems()
    {
      PlayerModel.DailyBonusInfo info = player.Model.dailyBonus;
      int i = 0;
      // Slots are filled in the dictionary's enumeration order, stopping at whichever runs out
      // first: the slots or 14 entries.
      foreach(var data in DailyBonusData.itemDic.Values)
      {
        if(i > itemList.Count - 1)
          break;

        itemList[i].Load(this, data, data.day == info.day, data.day < info.day);
        i++;

        if(i>=14)
          break;
      }
    }

    private void LoadPanel()
    {
      var info = player.Model.dailyBonus;
      Debug.LogFormat("NextBonus sec {0}", info.NextBonus);

      // Example: on day 3 with a FirstBonusTimeSpan of 5 days, 15 days are shown; on day 1 the
      // full 20 are shown.
      int days = 20;
      if(info.day > 1)
        days -= info.FirstBonusTimeSpan.Days;

      if(days > 1)
        leftedDays.text = string.Format("<color={0}>{1}</color> {2} {3}", YELLOW_HEX,  LocaleData.instance.dailyLeftedMessage, days, LocaleData.instance.commonDay);
      else
        leftedDays.text = string.Format("<color={0}>{1}</color> {2} {3}", YELLOW_HEX, LocaleData.instance.dailyLeftedMessage, 
          14 - info.FirstBonusTimeSpan.Hours , LocaleData.instance.commonHour);

      currentItem = itemList.FirstOrDefault(f => f.Data.day == info.day);
      if(currentItem == null)
      {
        getBtn.gameObject.SetActive(false);
        timeToNext.gameObject.SetActive(false);
        return;
      }

      if(info.CanGetBonus)
      {
        getBtn.gameObject.SetActive(true);
        timeToNext.gameObject.SetActive(false);

        // Clearing the listeners first keeps repeated loads from stacking several OnGetClick
        // handlers on the button.
        getBtn.onClick.RemoveAllListeners();
        getBtn.onClick.AddListener(OnGetClick);
      }
      else
      {
        getBtn.gameObject.SetActive(false);
        timeToNext.gameObject.SetActive(true);

        var sec = info.NextBonus;
        if(sec < 3600)
        {

          // Adding 1 rounds the minutes up, so 125 seconds shows 3 minutes and 30 seconds shows 1.
          int mins = 1 + (sec/60);
          timeToNext.text = string.Format("<color={0}>{1}</color> {2} {3}", 
            YELLOW_HEX,
            LocaleData.instance.dailyToNextMessage, mins, LocaleData.instance.commonMinute);
        }
        else
        {
          int hours = 24;
          // At 86400 seconds or more the value stays at 24; 7300 seconds gives 1 + 2 = 3 hours.
          if(sec < 24 * 3600)
            hours =  1 + (sec/ 3600);
          
          timeToNext.text = string.Format("<color={0}>{1}</color> {2} {3}", 
            YELLOW_HEX,
            LocaleData.instance.dailyToNextMessage, hours, LocaleData.instance.commonHour);
        }
      }

    }

    public void OnGetClick()
    {
      SoundView.Instance.ButtonClick();

      // The bonus state is checked again here, so a claim that is no longer allowed is ignored.
      if(!player.Model.dailyBonus.CanGetBonus)
        return;

      // The claimed item's data is kept here because the Load call below can replace currentItem
      // before the log line runs.
      var data = this.currentItem.Data;
      player.ApplyDrops(this.currentItem.Data.drop.ResourceList, 1, true);

      player.TryIncDailyBonus();

      if(currentItem.Data.drop.HasChestView)
      {
        // The drop is copied into the shared chest list, and the chest scene is loaded only after
        // the close animation finishes.
        Main.Instance.ChestDropList.Clear();
        Main.Instance.ChestDropList.AddRange(this.currentItem.Data.drop.ResourceList);
        Main.Instance.KilledLastWin = string.Empty;

        OnClose += () =>
        {
          Main.Instance.TryLoadChestScene(true);
        };

        PlayCloseAnim();
      }
      else
        this.Load();

      //логгирование
      Main.Instance.LogManager.ProcessDailyLog(data.id, data.drop);
    }

    public void OpenChestBonusPanel()
    {
      var panel = OpenPanel<ChestBonusPanel>(
        "GUI/ChestBonusPanel", 
        true,
        true, 
        true, 
        false, 
        false,
        false
      );
      panel.Load(this, 0);
    }
  }
}
