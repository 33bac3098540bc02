/*
 * Root shape for JsonUtility.FromJson when the library JSON is parsed. The document must hold a
 * response object, and each Response field is filled from the JSON key with the same name.
 * LibraryManager keeps one such container per language.
 */
namespace GameServer
{
[System.Serializable]
public class JSONContainer
    {
        public Response response;
        [System.Serializable]
        public class Response
        {
            /// <summary>
            /// control and locale are single objects; every other section is an array of entries.
            /// </summary>
            public ControlLibItem control;
            public ModificatorLibItem[] modificator;
            public ResistLibItem[] resist;
            public BuffLibItem[] buff;
            public ChestLibItem[] chest;
            public EnemyLibItem[] enemy;
            public GroupTypeLibItem[] groupType;
            public HeroLibItem[] hero;
            public ZoneLibItem[] zone;
            public LevelLibItem[] level;
            public TowerLibItem[] tower;
            public TowerPhaseLibItem[] towerPhase;
            public SoldierLibItem[] soldier;
            public CurrencyLibItem[] currency;
            public FragmentLibItem[] fragment;
            public FragmentGroupLibItem[] fragmentGroup;
            public TagLibItem[] tag;
            public TileAssetLibItem[] tileAsset;
            public ObjectAssetLibItem[] objectAsset;
            public LevelIconLibItem[] levelIcon;
            public BankLibItem[] bank;
            public LocaleLibItem locale;
            public HintLibItem[] hint;
            public DailyBonusLibItem[] dailyBonus;
            public AchievementLibItem[] achievement;
            public DialogLibItem[] dialog;
            public CharacterLibItem[] character;
            public BankActionLibItem[] bankAction;
            public TargetingLibItem[] targeting;
            /// <summary>
            /// The JSON key is notificationMobile, the field name, and not the type name, because
            /// JsonUtility matches on field names.
            /// </summary>
            public NotificationLibItem[] notificationMobile;
            public ModificatorIconLibItem[] modificatorIcon;
            public FortuneLibItem[] fortune;

        }
    }
}
