/*
 * Ends the tutorial chain at once: Start stores the map manager and calls OnFinish, which clears
 * the manager's TutorialScenarios and saves Finish as a completed scenario.
 */
namespace UI.Tutorial
{
    public class GoToThirdChapterScenario : BaseScenario
    {
        MapGUIManager mapGuiManager;
        DialogPanel dialogPanel;
        Panel tutorialManager;

        public GoToThirdChapterScenario() { }

        public override void Start(BaseGUIManager manager)
        {
            mapGuiManager = (MapGUIManager)manager;

            OnFinish();
        }

        void OnFinish()
        {
            if (tutorialManager != null) tutorialManager.Stop();

            mapGuiManager.TutorialScenarios = null;

            Main.Instance.player.SaveCompleteScenario(SceneCanvasType.Finish.ToString());
        }
    }
}
