/*
 * Names the tutorial steps with string ids and maps each to its position in the sequence, from
 * SelectFirstMapLevel at 0 to Finish at 16. GetStepById and GetIdByStep convert in either
 * direction with switch statements. The two dictionaries hold the same id-to-number pairs as those
 * switches. Scenarios pass these ids to SaveCompleteScenario when a step is done. The TryStart
 * overloads are chosen at compile time by the static type of the manager or panel passed in;
 * GoToUpgradeScenario calls the map overload to look for the next scenario.
 */
using System.Collections.Generic;

namespace UI.Tutorial
{
    public static class ScenarioFactory
    {
        #region step strings

        /// <summary>
        /// The ids must stay const because GetStepById uses them as switch case labels, which must
        /// be compile-time constants. Each value equals its name.
        /// </summary>
        public const string SelectFirstMapLevel = "SelectFirstMapLevel";

        public const string FirstLevel = "FirstLevel";

        public const string UpgradeScene = "UpgradeScene";

        public const string SelectSecondMapLevel = "SelectSecondMapLevel";

        public const string SecondLevel = "SecondLevel";

        public const string Ads = "Ads";

        public const string FourthLevel = "FourthLevel";

        public const string BonusScene = "BonusScene";

        public const string FifthLevel = "FifthLevel";

        public const string MarketScene = "MarketScene";

        public const string SixthLevel = "SixthLevel";

        public const string HeroScene = "HeroScene";

        public const string NinthLevel = "NinthLevel";

        public const string UpgradeHeroScene = "UpgradeHeroScene";

        public const string GoToSeveralScene = "GoToSeveralScene";

        public const string GoToThirdChapter = "GoToThirdChapter";

        public const string Finish = "Finish";

        #endregion

        /// <summary>
        /// Holds the same pairs as GetStepById, so a step number changed in one place has to be
        /// changed in all three.
        /// </summary>
        private static Dictionary<string, int> scenariosSteps = new Dictionary<string, int>()
        {
            { SelectFirstMapLevel, 0 },
            { FirstLevel, 1 },
            { UpgradeScene, 2 },
            { SelectSecondMapLevel, 3 },
            { SecondLevel, 4 },
            { Ads, 5 },
            { FourthLevel, 6 },
            { BonusScene, 7 },
            { FifthLevel, 8 },
            { MarketScene, 9 },
            { SixthLevel, 10 },
            { HeroScene, 11 },
            { NinthLevel, 12 },
            { UpgradeHeroScene, 13 },
            { GoToSeveralScene, 14 },
            { GoToThirdChapter, 15 },
            { Finish, 16 },
        };

        /// <summary>
        /// Holds the same number for every id as scenariosSteps.
        /// </summary>
        private static Dictionary<string, int> scenariosDependances = new Dictionary<string, int>()
        {
            { SelectFirstMapLevel, 0 },
            { FirstLevel, 1 },
            { UpgradeScene, 2 },
            { SelectSecondMapLevel, 3 },
            { SecondLevel, 4 },
            { Ads, 5 },
            { FourthLevel, 6 },
            { BonusScene, 7 },
            { FifthLevel, 8 },
            { MarketScene, 9 },
            { SixthLevel, 10 },
            { HeroScene, 11 },
            { NinthLevel, 12 },
            { UpgradeHeroScene, 13 },
            { GoToSeveralScene, 14 },
            { GoToThirdChapter, 15 },
            { Finish, 16 },
        };

        /// <summary>
        /// Any id not listed, including null, falls through to 17, one past Finish. For example,
        /// "Foo" returns 17.
        /// </summary>
        public static int GetStepById(string id)
        {
            switch (id)
            {
                case SelectFirstMapLevel:
                    return 0;
                case FirstLevel:
                    return 1;
                case UpgradeScene:
                    return 2;
                case SelectSecondMapLevel:
                    return 3;
                case SecondLevel:
                    return 4;
                case Ads:
                    return 5;
                case FourthLevel:
                    return 6;
                case BonusScene:
                    return 7;
                case FifthLevel:
                    return 8;
                case MarketScene:
                    return 9;
                case SixthLevel:
                    return 10;
                case HeroScene:
                    return 11;
                case NinthLevel:
                    return 12;
                case UpgradeHeroScene:
                    return 13;
                case GoToSeveralScene:
                    return 14;
                case GoToThirdChapter:
                    return 15;
                case Finish:
                    return 16;
                default:
                    return 17;
            }
        }

        /// <summary>
        /// Any number outside 0 to 16, such as -1 or 17, returns Finish. So
        /// GetIdByStep(GetStepById("Foo")) gives "Finish".
        /// </summary>
        public static string GetIdByStep(int step)
        {
            switch (step)
            {
                case 0:
                    return SelectFirstMapLevel;
                case 1:
                    return FirstLevel;
                case 2:
                    return UpgradeScene;
                case 3:
                    return SelectSecondMapLevel;
                case 4:
                    return SecondLevel;
                case 5:
                    return Ads;
                case 6:
                    return FourthLevel;
                case 7:
                    return BonusScene;
                case 8:
                    return FifthLevel;
                case 9:
                    return MarketScene;
                case 10:
                    return SixthLevel;
                case 11:
                    return HeroScene;
                case 12:
                    return NinthLevel;
                case 13:
                    return UpgradeHeroScene;
                case 14:
                    return GoToSeveralScene;
                case 15:
                    return GoToThirdChapter;
                case 16:
                    return Finish;
                default:
                    return Finish;
            }
        }

        #region factory method

        /// <summary>
        /// The map overload returns a bool. GoToUpgradeScenario ignores its result.
        /// </summary>
        public static bool TryStart(MapGUIManager manager)
        {
            return false;
        }

        public static void TryStart(LevelGUIManager manager)
        {
        }

        public static void TryStart(ScreenWithTabAndScrollablePages.BaseTabManager manager)
        {
        }

        public static void TryStart(MarketGUIManager manager)
        {
        }

        public static void TryStart(HeroGUIManager manager)
        {
        }

        public static void TryStart(BonusGUIManager manager)
        {
        }

        public static void TryStart(UpdateGUIManager manager)
        {
        }

        public static void TryStart(ChapterGUIManager manager)
        {
        }

        public static void TryStart(StartLevelPanel panel)
        {
        }

        #endregion
    }
}
