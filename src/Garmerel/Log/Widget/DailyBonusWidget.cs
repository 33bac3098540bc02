/*
 * Debug panel that overwrites the current player's daily bonus state. Each set button parses an
 * integer from its text field and passes it to the matching hack setter on
 * player.Model.dailyBonus. It then reloads the daily bonus scene, but only if that scene is open,
 * so the change shows at once. The close button asks ParentNode to dismiss the widget.
 */
namespace Garmerel.Log.Widget
{
	using UnityEngine;
	using UnityEngine.UI;
	using Debug = global::Debug;

	public class DailyBonusWidget : HUDWidget
	{
	    [SerializeField]
	    public Text resetCooldownTxt;
	    [SerializeField]
	    public Text dayCooldownTxt;
	    [SerializeField]
	    public Text dayTxt;

	    [SerializeField]
	    public Button resetDayCooldownBtn;
	    [SerializeField]
	    public Button setResetCooldownBtn;
	    [SerializeField]
	    public Button setDayCooldownBtn;
	    [SerializeField]
	    public Button setDayBtn;
	    [SerializeField]
	    public Button closeBtn;

		public override void Initialize()
	    {
	        // The lambdas capture this local, so they keep using the player that existed when
	        // Initialize ran, even if Main.Instance.player changes later.
	        var player = Main.Instance.player;
	        resetDayCooldownBtn.onClick.AddListener(
	            () =>
	            {
	                player.Model.dailyBonus.SetDayCooldownHack(0);

	                if (Main.Instance.IsOnBonusScene)
	                {
	                    Main.Instance.LoadDailyBonusScene(false);
	                }
	            }
	        );

	        setDayCooldownBtn.onClick.AddListener(
	            () =>
	            {
	                // int.Parse throws on empty or non-numeric text, which ends the handler before
	                // the setter runs. Unlike the day field, no range check is made here.
	                var value = int.Parse(dayCooldownTxt.text);
	                player.Model.dailyBonus.SetDayCooldownHack(value);

	                if (Main.Instance.IsOnBonusScene)
	                {
	                    Main.Instance.LoadDailyBonusScene(false);
	                }
	            }
	        );

	        setResetCooldownBtn.onClick.AddListener(
	            () =>
	            {
	                var value = int.Parse(resetCooldownTxt.text);
	                player.Model.dailyBonus.SetResetCooldownHack(value);

	                if (Main.Instance.IsOnBonusScene)
	                {
	                    Main.Instance.LoadDailyBonusScene(false);
	                }
	            }
	        );

	        setDayBtn.onClick.AddListener(
	            () =>
	            {
	                var value = int.Parse(dayTxt.text);
	                // Day must be at least 1. For example, "0" is logged and returns without a
	                // change, while "3" calls SetDayHack(3).
	                if (value <= 0)
	                {
	                    Debug.LogErrorFormat("Некорректное значение: {0}", value);
	                    return;
	                }

	                player.Model.dailyBonus.SetDayHack(value);

	                if (Main.Instance.IsOnBonusScene)
	                {
	                    Main.Instance.LoadDailyBonusScene(false);
	                }
	            }
	        );

	        closeBtn.onClick.AddListener(
	            () =>
	            {
	                ParentNode.DismissWidget();
	            }
	        );
		}

		/// <summary>
		/// Nothing is redrawn per frame; all work happens in the click handlers.
		/// </summary>
		public override void Draw()
		{

		}
	}
}
