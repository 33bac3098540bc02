/*
 * Displays one location banner on the chapter map and picks its sprite from the player's progress.
 * Load stores the location, routes button clicks to the manager's OnClick, and sets a state from
 * the progress. That state, joined with the location's icon id, names the banner sprite. The
 * animator stays off until AnimateAppear or AnimateForLastComplete turns it on.
 * AnimateForLastComplete holds back the sprite change until OnSpriteChangeAnim is called.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace UI
{
    public class MapLevelItem : MonoBehaviour
    {
        #region Nested

        /// <summary>
        /// Sprite-name prefixes, one per State; ConcatIconPath puts one of them in front of the
        /// icon id.
        /// </summary>
        private struct IconStateName
        {
            public const string OPEN = "bannerOpen";
            public const string BASE_LEVEL = "bannerBaseLevel";
            public const string ONE_HIT = "bannerOneHitLevel";
            public const string PRESET_TOWER = "bannerHardLevel";
        }

        private enum State
        {
            Open,
            BaseLevel,
            SecondLevel,
            ThirdLevel
        }

        #endregion

        /// <summary>
        /// A one-shot handler queued by AnimateForLastComplete; the handler sets this field to null
        /// when it runs.
        /// </summary>
        public Action onSpriteChangeAnim;
        
        [SerializeField] private Image icon;
        [SerializeField] private Text levelNumber;
        [SerializeField] private Button button;
        [SerializeField] private Animator visualAnimator;
        [SerializeField] private RuntimeAnimatorController appearAnimatorController;
        [SerializeField] private RuntimeAnimatorController colorAnimatorController;

        private ChapterData.LocationIcon location;
        /// <summary>
        /// Starts as Open and keeps its previous value when SetCurrentState is given null progress.
        /// </summary>
        private State currentState;

        public void Load(ChapterData.LocationIcon location, LocationProgress progress, MapGUIManager manager)
        {
            this.location = location;

            button.onClick.AddListener(() =>
            {
                if (manager.OnClick != null)
                    manager.OnClick(location);
            });

            name = location.ToString();
            levelNumber.text = location.DotId.ToString();
            
            
            // Must run before UpdateView, because the sprite name is built from currentState.
            SetCurrentState(progress);

            // Keeps the banner static until one of the Animate methods turns the animator back on.
            visualAnimator.enabled = false;
            
            UpdateView(progress);
        }

        private void SetCurrentState(LocationProgress progress)
        {
            if (progress == null)
                return;

            currentState = State.Open;
            // Scans from the end, so the last completed entry wins: for [true, true, false] index
            // 1 is found and the state becomes SecondLevel. An index past 2 falls to the default
            // case in ConcatIconPath and gives an empty prefix.
            for (int i = progress.levelCompleteList.Count - 1; i >= 0; i--)
            {
                if (progress.levelCompleteList[i])
                {
                    currentState = (State)(i + 1);
                    break;
                }
            }
        }

        private void UpdateView(LocationProgress progress)
        {
            icon.sprite = GetSprite(location.IconId);
            icon.SetNativeSize();
        }

        private Sprite GetSprite(int iconId)
        {
            // Looks up the prefix plus the icon id first, then the prefix alone if that returns
            // null. For example, BaseLevel with id 3 tries "bannerBaseLevel3", then
            // "bannerBaseLevel".
            return Main.Instance.Sprites.GetLevelIconSprite(ConcatIconPath(iconId.ToString())) 
                   ?? Main.Instance.Sprites.GetLevelIconSprite(ConcatIconPath(string.Empty));
        }

        private string ConcatIconPath(string iconIdText)
        {
            string state;
            switch (currentState)
            {
                case State.Open:
                    state = IconStateName.OPEN;
                    break;
                case State.BaseLevel:
                    state = IconStateName.BASE_LEVEL;
                    break;
                case State.SecondLevel:
                    state = IconStateName.ONE_HIT;
                    break;
                case State.ThirdLevel:
                    state = IconStateName.PRESET_TOWER;
                    break;
                default:
                    state = string.Empty;
                    break;
            }

            return state + iconIdText;
        }

        public void AnimateAppear()
        {
            gameObject.SetActive(true);
            visualAnimator.enabled = true;
            visualAnimator.runtimeAnimatorController = appearAnimatorController;
            visualAnimator.SetTrigger("Animate");
        }

        public void AnimateForLastComplete(LocationProgress oldProgress, LocationProgress newProgress)
        {
            if (newProgress == null)
                return;

            visualAnimator.runtimeAnimatorController = colorAnimatorController;
            visualAnimator.enabled = true;
            visualAnimator.SetTrigger("Animate");

            // The new state and sprite are applied only when OnSpriteChangeAnim is called, not at
            // the moment the colour animation is triggered.
            onSpriteChangeAnim +=()=>
            {
                onSpriteChangeAnim = null;
                
                SetCurrentState(newProgress);
                icon.sprite = GetSprite(location.IconId);
            };
        }

        public void OnVisualAnimFinish()
        {
        }

        /// <summary>
        /// Runs the pending handler, if any; until this is called, the new progress passed to
        /// AnimateForLastComplete is not shown.
        /// </summary>
        public void OnSpriteChangeAnim()
        {
            if (onSpriteChangeAnim != null)
                onSpriteChangeAnim();
        }
    }
}
