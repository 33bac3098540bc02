using System;
using UnityEngine;

namespace UI.ScreenWithTabAndScrollablePages
{
    /// <summary>
    /// One entry in a tab's list. The tab sets onClick to open the entry's page; the entry calls it
    /// from its own button.
    /// </summary>
    public abstract class BaseItem : MonoBehaviour
    {
        public Action onClick;

        public abstract void Load(int dataId, BaseTab tab);

        /// <summary>
        /// Shows or hides the selection; returns true when the entry took the selection.
        /// </summary>
        public abstract bool SetSelected(bool value);
    }
}
