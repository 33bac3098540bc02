/*
 * Panel holding one achievement notification component assigned in the inspector.
 */
using UnityEngine;

namespace UI
{
    public class NotificationPanel : BasePanel
    {
        [SerializeField] public AchieveGUINotification notification;
    }
}
