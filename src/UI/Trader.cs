/*
 * Drives the market trader character: per-part animations for reactions (hello, select, buy, sad,
 * burp) and a speech bubble that shows either a short message or buff details. Only one reaction
 * plays at a time. A reaction asked for while another plays is queued, the latest request winning,
 * and runs once every animated part has returned to idle. Random burps fire every 5 to 10 seconds
 * while nothing plays or waits. The bubble opens after a short delay and closes by playing its
 * animation backwards. A shown buff bubble is pinned against closing until SetBuffInfo or
 * HideBuffInfo unpins it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Garmerel.Uniswf;

namespace UI
{
    public class Trader : MonoBehaviour
    {
        /// <summary>
        /// Delay in seconds before a bubble opens, giving a preceding close time to play.
        /// </summary>
        private const float BUBBLE_CLOSE_DELAY = 0.25f;

        public enum CharAnimAction
        {
            Idle,
            Hello,
            OnSelect,
            OnBuy,
            Sad,
            Burp
        }
        private enum CharAnimPart
        {
            body,
            hand,
            head
        }

        /// <summary>
        /// Indexed by CharAnimPart, so the list order must be body, hand, head (0, 1, 2).
        /// </summary>
        [SerializeField] private List<SimpleUIAnimator> charAnimList;
        [SerializeField] private Animator bubbleAnimator;
        [SerializeField] private GameObject smallBubble;
        [SerializeField] private GameObject bigBubble;
        [SerializeField] private Text bubbleText;
        [SerializeField] private Text buffCount;
        [SerializeField] private Text buffTitle;
        [SerializeField] private Text buffDescription;

        private CharAnimAction currentAnimAction;
        private CharAnimAction nextAnimAction;
        /// <summary>
        /// Number of part animations still running for the current reaction; it is 2 when head and
        /// hand both animate and 1 for a burp, and TrySetIdle returns to Idle when it reaches 0.
        /// </summary>
        private int idleLock = 0;
        /// <summary>
        /// False while a buff bubble is shown, which makes HideBubble do nothing.
        /// </summary>
        private bool canCloseBubble = true;

        private void Start()
        {
            // The body (index 0) loops idle from the start; reactions animate only head and hand.
            charAnimList[0].Play(UnitAnimator.State.idle, true);

            bubbleAnimator.Play("Close");
            PlayHello();
            TryRandomPlayBurp();
        }

        /// <summary>
        /// Unpins any buff bubble, closes the current one, and opens the new buff's details after
        /// the delay.
        /// </summary>
        public void SetBuffInfo(BuffTypeData data)
        {
            canCloseBubble = true;
            HideBubble();
            ShowBubble(data);
        }

        /// <summary>
        /// Without closeImmediately, this only unpins the bubble, so it closes at the next
        /// HideBubble, such as when a reaction ends.
        /// </summary>
        public void HideBuffInfo(bool closeImmediately = false)
        {
            canCloseBubble = true;
            if (closeImmediately)
            {
                HideBubble();
            }
        }

        public void SetBuffCount(BuffTypeData data)
        {
            // Builds "<localized label>: <count>", for example "...: 3" when the player owns three
            // of the buff.
            buffCount.text = string.Format(LocaleData.instance.marketYouHave + ": {0}",
                Main.Instance.player.Model.GetCurrentCount(data));
        }

        /// <summary>
        /// While a reaction plays, the request replaces any earlier queued one instead of playing.
        /// Idle has no case, so asking for it does nothing.
        /// </summary>
        public void Play(CharAnimAction animAction)
        {
            if (currentAnimAction != CharAnimAction.Idle)
            {
                nextAnimAction = animAction;
                return;
            }

            switch (animAction)
            {
                case CharAnimAction.Hello:
                    {
                        PlayHello();
                        break;
                    }
                case CharAnimAction.OnSelect:
                    {
                        PlayOnSelect();
                        break;
                    }
                case CharAnimAction.OnBuy:
                    {
                        PlayOnBuy();
                        break;
                    }
                case CharAnimAction.Sad:
                    {
                        PlaySad();
                        break;
                    }
                case CharAnimAction.Burp:
                    {
                        PlayBurp();
                        break;
                    }
            }
        }

        private void PlayHello()
        {
            ShowBubble(LocaleData.instance.marketTraderOnEnter);
            currentAnimAction = CharAnimAction.Hello;
            idleLock = 2;
            PlayCharAnim(CharAnimPart.head, new[] { UnitAnimator.State.attack });
            PlayCharAnim(CharAnimPart.hand, new[] { UnitAnimator.State.attack });
        }

        private void PlayOnSelect()
        {
            ShowBubble(FindObjectOfType<MarketGUIManager>().SelectedItem.Data);
            currentAnimAction = CharAnimAction.OnSelect;
            idleLock = 2;
            PlayCharAnim(CharAnimPart.head, new[] { UnitAnimator.State.attack });
            PlayCharAnim(CharAnimPart.hand, new[] { UnitAnimator.State.attack2, UnitAnimator.State.attack4 });
        }

        private void PlayOnBuy()
        {
            ShowBubble(LocaleData.instance.marketTraderOnBuy);
            currentAnimAction = CharAnimAction.OnBuy;
            idleLock = 2;
            PlayCharAnim(CharAnimPart.head,
                new[] { UnitAnimator.State.attack, UnitAnimator.State.attack4, UnitAnimator.State.attack2 });
            PlayCharAnim(CharAnimPart.hand, new[] { UnitAnimator.State.attack, UnitAnimator.State.attack });
        }

        private void PlaySad()
        {
            ShowBubble(LocaleData.instance.marketTraderSad);
            currentAnimAction = CharAnimAction.Sad;
            idleLock = 2;
            PlayCharAnim(CharAnimPart.head, new[] { UnitAnimator.State.attack3, UnitAnimator.State.attack });
            PlayCharAnim(CharAnimPart.hand, new[]
                {
                    UnitAnimator.State.attack2,
                    UnitAnimator.State.attack3,
                    UnitAnimator.State.attack3,
                    UnitAnimator.State.attack4
                });
        }

        private void PlayBurp()
        {
            currentAnimAction = CharAnimAction.Burp;
            idleLock = 1;
            PlayCharAnim(CharAnimPart.head, new[] { UnitAnimator.State.attack4 });
        }

        /// <summary>
        /// Plays the state sequence once on one part. When it ends, that part loops idle again and
        /// one unit of idleLock is released.
        /// </summary>
        private void PlayCharAnim(CharAnimPart charAnimPart, UnitAnimator.State[] stateList)
        {
            charAnimList[(int)charAnimPart].Play(stateList, false, () =>
            {
                charAnimList[(int)charAnimPart].Play(UnitAnimator.State.idle, true);
                TrySetIdle();
            });
        }

        /// <summary>
        /// Called once per finished part animation; only the last one completes the reaction,
        /// closes the bubble (unless pinned) and starts any queued reaction.
        /// </summary>
        private void TrySetIdle()
        {
            idleLock--;
            if (idleLock > 0)
            {
                return;
            }

            currentAnimAction = CharAnimAction.Idle;
            HideBubble();

            if (nextAnimAction != CharAnimAction.Idle)
            {
                // Play runs at once because the state is already Idle; the queue is cleared
                // afterwards, so the reaction just started is not queued again.
                Play(nextAnimAction);
                nextAnimAction = CharAnimAction.Idle;
            }
        }

        /// <summary>
        /// Schedules itself again after each attempt, so the burp check recurs for the object's
        /// lifetime; a burp is skipped whenever a reaction plays or is queued.
        /// </summary>
        private void TryRandomPlayBurp()
        {
            var delay = UnityEngine.Random.Range(5f, 10f);
            this.Invoke(delay, () =>
            {
                if (currentAnimAction == CharAnimAction.Idle &&
                    nextAnimAction == CharAnimAction.Idle)
                {
                    PlayBurp();
                }

                TryRandomPlayBurp();
            });
        }

        /// <summary>
        /// Unlike the message overload, this does not close the bubble first. After the delay it
        /// pins the bubble and switches to the big layout with the buff's title, description and
        /// owned count.
        /// </summary>
        private void ShowBubble(BuffTypeData data)
        {
            this.Invoke(BUBBLE_CLOSE_DELAY, () =>
            {
                canCloseBubble = false;
                bigBubble.SetActive(true);
                smallBubble.SetActive(false);

                buffTitle.text = data.title;
                buffDescription.text = data.description;
                SetBuffCount(data);

                // Clearing the opposite trigger keeps a stale Close from firing after Open; Speed
                // 1 plays the open animation forwards.
                bubbleAnimator.ResetTrigger("Close");
                bubbleAnimator.SetTrigger("Open");
                bubbleAnimator.SetFloat("Speed", 1);
            });
        }

        /// <summary>
        /// Starts closing the current bubble, unless pinned, then after the delay switches to the
        /// small layout with the message and reopens it.
        /// </summary>
        private void ShowBubble(string message)
        {
            HideBubble();

            this.Invoke(BUBBLE_CLOSE_DELAY, () =>
            {
                bigBubble.SetActive(false);
                smallBubble.SetActive(true);
                bubbleText.text = message;

                bubbleAnimator.ResetTrigger("Close");
                bubbleAnimator.SetTrigger("Open");
                bubbleAnimator.SetFloat("Speed", 1);
            });
        }

        /// <summary>
        /// A pinned buff bubble ignores close requests; otherwise it clears Open, sets Close and
        /// runs the animation backwards with Speed -1.
        /// </summary>
        private void HideBubble()
        {
            if (!canCloseBubble)
            {
                return;
            }

            bubbleAnimator.ResetTrigger("Open");
            bubbleAnimator.SetTrigger("Close");
            bubbleAnimator.SetFloat("Speed", -1);
        }
    }
}
