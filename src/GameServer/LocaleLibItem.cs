/*
 * The single locale object of the library JSON, which JsonUtility maps onto one public string per
 * text key. Keys are matched on exact field names, so each field name here is the contract with
 * the server's locale section. Renaming a field, changing its case or fixing its spelling stops
 * that text from loading. Fields are grouped by name prefix only for reading, and JsonUtility
 * ignores their order. Each language container holds its own LocaleLibItem, because LibraryManager
 * fetches the library once per locale.
 */
namespace GameServer
{
    [System.Serializable]
    public class LocaleLibItem
    {
        /// <summary>
        /// To add a text, add a public string field whose name equals the new JSON key. JsonUtility
        /// skips keys that have no matching field.
        /// </summary>
        public string commonBuy;
        public string commonBuyFor;
        public string commonYouHave;
        public string commonExit;
        public string commonRestart;
        public string commonOK;
        public string commonBack;
        public string commonLocked;
        public string commonSelect;
        public string commonSpecials;
        /// <summary>
        /// Keep the single-t spelling of commonAtributes, because the JSON key has to match it
        /// letter for letter.
        /// </summary>
        public string commonAtributes;
        public string commonMinute;
        public string commonHour;
        public string commonDay;
        /// <summary>
        /// The three fields ending in Format are stored as plain strings, and this class does not
        /// check their contents.
        /// </summary>
        public string commonHourMinFormat;
        public string commonHourMinSecFormat;
        public string commonDayHourFormat;
        public string commonFree;
        public string commonNext;
        public string commonClose;
        public string commonThousand;
        public string commonYes;
        public string commonNo;
        public string commonTimeLeft;
        public string commonSend;
        public string commonUnlock;
        public string commonMap;
        public string commonLevel;
        public string commonHeroTab;
        public string commonAbility;
        public string commonOpen;
        public string commonGet;
        public string commonCost;
        public string commonSecond;

        public string mapAchieveBtn;
        public string mapBookBtn;
        public string mapChestBtn;
        public string mapUpgradeBtn;
        public string mapHeroBtn;
        public string mapMarketBtn;
        public string mapDailyBonusBtn;
        public string mapChapter;
        /// <summary>
        /// fortuneMapBtn sits among the map keys, but its key starts with fortune. Where a field
        /// sits in the class has no effect on parsing.
        /// </summary>
        public string fortuneMapBtn;

        public string bankGoldTab;
        public string bankHardTab;
        public string bankChestTab;

        public string settingsTitle; 
        public string settingsOnSwitch;
        public string settingsOffSwitch;
        public string settingsRateBtn;
        public string settingsRestorePaymentBtn;
        public string settingsFAQ;
        public string settingsSupport;
        public string settingsAuthBtnOffline;
        public string settingsLangBtn;
        public string settingsQuality;
        public string settingsQualityHigh;
        public string settingsQualityRecommended;
        public string settingsQualityLow;

        public string levelStartPlayBtn;
        public string levelStartDownload;
        public string levelStartCondition;
        public string levelStartBoost;
        public string levelStartBaseType;
        public string levelStartOneHitType;
        public string levelStartPresetType;
        public string levelStartLifeCondition;
        public string levelStartWaveCondition;
        public string levelStartSpecCondition;
        public string levelStartLoadMessage;
        public string levelStartWeightMessage;
        public string levelStartNoInternet;
        public string levelStartReward;
        public string levelStartEnemy;
        public string levelStartChooseTower;
        /// <summary>
        /// startLevelSelectTower does not follow the levelStart prefix, so its JSON key is exactly
        /// startLevelSelectTower as written.
        /// </summary>
        public string startLevelSelectTower;
        public string levelStartHero;
        public string levelStartHeroPanelTitle;
        public string levelStartHeroPanelMessage;
        public string levelStartHeroAlertTitle;
        public string levelStartHeroAlertMessage;

        public string marketYouHave;
        public string marketEmptyMessage;

        public string heroTabHired;
        public string heroTabSelected;
        public string heroDeselectBtn;

        public string upgradeTitleGrade;
        public string upgradeTowerTab;
        public string upgradeAbilityTab;
        public string upgradeUpgradeBtn;
        public string upgradePrice;
        public string upgradeTime;
        public string upgradeCompleteBtn;
        public string upgradeCompleteFor;
        public string upgradeCompleteTowerMessage;
        public string upgradeCompleteAbilityMessage;
        public string upgradeAlertCost;
        public string upgradeAlertPlayBtn;
        public string upgradeAlertBankBtn;
        public string upgradeAlertChestBtn;
        public string upgradeAlertMessage;
        public string upgradeAlertFastGold;
        public string upgradeAlertFastHeroAbility;
        public string upgradeAlertFastRuby;
        public string upgradeCompleteAlertTitle;
        public string upgradeCompleteAlertMessage;
        public string upgradeUpdateBtn;
        /// <summary>
        /// These two completeUnlockTower fields are listed among the upgrade keys only for reading.
        /// Their keys are their own names.
        /// </summary>
        public string completeUnlockTowerLeftedTime;
        public string completeUnlockTowerAdsBtn;
        public string upgradeHeroAbilityBtn;
        public string upgradeHeroOpenBtn;
        public string upgradeHeroPoints;
        public string upgradeHeroPanelBtn;
        public string upgradeHeroCost;
        public string upgradeHeroPanelQuestion;
        public string unlockTowerAlertTitle;
        public string unlockTowerAlertDescription;
        public string unlockTowerAlertLaterBtn;
        public string completeUnlockTowerAlertTitle;
        public string completeUnlockTowerAlertDescription;

        public string chestBonusTitle;
        public string chestBonusDescription;
        public string chestBonusBtn;

        public string bookEnemyTab;
        public string bookTowerTab;
        public string bookHintTab;
        public string bookHintIsRead;

        public string achieveGetBtn;
        public string achieveComplete;

        public string chapterUnlockTitle;
        public string chapterUnlockDescription;
        public string chapterUnlockFor;
        public string chapterUnlockBtn;

        public string lastChanceTitle;
        public string lastChanceDescription;
        public string lastChanceMessage;

        public string buildSellTitle;
        public string buildSellFor;

        public string dailyToday;
        public string dailyTomorrow;
        public string daily2xDescription;
        public string dailyGetBtn;
        /// <summary>
        /// The word Lefted is part of the key dailyLeftedMessage and must stay as written.
        /// </summary>
        public string dailyLeftedMessage;
        public string dailyToNextMessage;

        public string levelWinTitle;
        public string levelWinKills;
        public string levelWinLives;
        public string levelWinYouGot;

        public string levelLoseTitle;

        public string marketTraderOnEnter;
        public string marketTraderOnClick;
        public string marketTraderOnBuy;
        public string marketTraderSad;

        public string towerSmallRange;
        public string towerFarRange;
        public string towerMiddleRange;

        public string enemyNearAttack;
        public string enemyFarAttack;

        public string enemyVeryFast;
        public string enemyFast;
        public string enemySlow;
        public string enemyVerySlow;

        public string characteristicRange;
        public string characteristicHealth;
        public string characteristicMovement;
        public string characteristicDamage;
        public string characteristicAttackSpeed;
        public string characteristicAttack;
        public string characteristicDestroy;
        public string characteristicSlowdown;
        public string characteristicPrice;
        public string characteristicPhase;

        public string newGameBtn;
        public string serverGameBtn;

        public string loading;
        public string levelBoostBtn;

        public string alertExitTitle;
        public string alertExitMessage;
        
        public string alertRemoveSaveTitle;
        public string alertRemoveSaveMessage;

        public string alertInternetSaveTitle;
        public string alertInternetSaveMessage;

        public string alertIgnoreServerMessage;

        public string qualityAlertTitle;
        public string qualityAlertMessageHigh;
        public string qualityAlertMessageLow;

        public string loadLocalProgress;
        public string loadCheckInternet;
        public string loadAuthGPGS;
        public string loadUniqueId;
        public string loadSendReport;
        public string loadServerVersion;
        public string loadServerProgress;
        public string loadBundle;
        public string loadBundleProgress;
        public string loadGameScene;
        public string loadProgress;

        public string disclaimerTD;

        public string tutorialSkipBtn;

        public string stockPanelDiscountBtn;

        public string rateTitle;
        public string rateDescription;

        public string downloadTitle;
        public string downloadMessage;
        public string downloadLater;
        public string downloadMarket;

        public string rewardTitle;
        public string rewardDescription;
        public string rewardGetBtn;

        public string wipeTitle;
        public string wipeDescription;

        public string compensationTitle;
        public string compensationDescription;

        public string adsRewardPanelTitle;
        public string adsRewardPanelDescription;
        public string adsRewardPanelTimeCut;
        public string adsRewardPanelShowLeft;
        public string adsRewardPanelResetTime;
        /// <summary>
        /// completeUnlockResetTimerSmallPanel is grouped with the ads panel texts, but it keeps its
        /// own key.
        /// </summary>
        public string completeUnlockResetTimerSmallPanel;

        public string levelWinAdsTitle;
        public string levelWinAdsMessage;
        public string levelWinAdsYouGot;
        public string levelWinAdsBtn;
        public string levelWinAdsShownMessage;

        public string alertNoInternetTitle;
        public string alertNoInternetMessage;

        public string towerInfoPanelTitle;
        public string towerInfoPanelRecommend;
        public string towerInfoPanelInfo;
        public string towerInfoPanelFragment;

        public string fortuneSpinBtn;

        public string fortuneAdsTitle;
        public string fortuneAdsWinBefore;
        public string fortuneAdsWinAfter;
        public string fortuneAdsBtn;
        public string fortunePayBtn;
        public string fortuneStopBtn;

        /// <summary>
        /// The capital X in these three names is part of their keys.
        /// </summary>
        public string adX2DropPanelTitle;
        public string adX2DropPanelDescription;
        public string adX2DropPanelGetBtn;

        public string heroInfoPanelTitle;
        public string heroUpgradeNotBought;
        public string heroUpgradeBuyBtn;
        public string heroAbilityComplete;
        /// <summary>
        /// These nine fields begin with a capital letter, so their JSON keys must begin with one
        /// too, because the name match is case-sensitive.
        /// </summary>
        public string SpdShort;
        public string RngShort;
        public string HpShort;
        public string DmgShort;
        public string Spd;
        public string Rng;
        public string Hp;
        public string Dmg;
        public string HeroExp;

        public string alertLocationLockedTitle;
        public string alertLocationLockedMessage;
        public string gameCenterBtn;

        public string internetFailTitle;
        public string internetFailMessage;
        public string internetFailBtn;
    }
}
