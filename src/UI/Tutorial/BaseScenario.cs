/*
 * Common base for tutorial scenarios, with empty Start and Break hooks to override and a Step
 * counter reported through LogStep.
 */
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Tutorial
{
    /// <summary>
    /// Базовый класс сценариев
    /// </summary>
    public abstract class BaseScenario
    {
        protected BaseScenario()
        { }

        public int Step { get; set; }

        public virtual void Start(BaseGUIManager manager)
        { }

        public virtual void Break()
        { }

        /// <summary>
        /// Отправить лог сценария
        /// </summary>
        protected void LogStep()
        {
            Debug.LogFormat("Tutorial log step: {0}", Step);
            Main.Instance.LogManager.ProcessTutorialLog(Step);
            // The value is reported before it is advanced, so a scenario that sets Step to 35 logs
            // 35 first and then 36.
            Step++;
        }
    }
}
