/*
 * Handles taps on the daily chest and the chest slots and keeps their 3D labels in step with
 * PlayerController's model. Update raycasts each new touch from mainCamera and sends a hit to
 * OnDailyClick or OnSlotClick. Open animations run in coroutines that set playAnimation, and input
 * is ignored until they finish. hackingIndex marks a slot whose countdown label Update refreshes
 * on frames without a new touch. A value of -1 means no slot is refreshed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BonusView : MonoBehaviour
{
    public Camera mainCamera;
    public ChestView dailyBonus;
    public ChestView[] slotList;

    private PlayerController playerController;
    private int hackingIndex;
    private bool playAnimation;

    private void Awake()
    {
        playerController = Main.Instance.player;

        Debug.AssertFormat(playerController != null, "PlayerController не загружен!");

        Debug.AssertFormat(dailyBonus != null, "Не подключен сундук для dailyBonus!");
    }

    private void Start()
    {
        UpdateDaily();
        ReloadSlotList();
    }

    private void Update()
    {
        // While an open animation plays, taps are ignored and countdown labels are not refreshed.
        if (playAnimation)
        {
            return;
        }
        if (InputHelper.TouchDown())
        {
            RaycastHit hit = new RaycastHit();
            Ray ray = mainCamera.ScreenPointToRay(InputHelper.TouchPosition());

            // Only colliders within 1000 units count. A hit on a collider that is neither the
            // daily chest nor a slot does nothing.
            if (Physics.Raycast(ray, out hit, 1000.0f))
            {
                if (hit.collider == dailyBonus.thisCollider)
                {
                    OnDailyClick();
                }
                else
                {
                    for (int i = 0; i < slotList.Length; i++)
                    {
                        if (hit.collider == slotList[i].thisCollider)
                        {
                            OnSlotClick(i);
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // Redraws the counting-down slot every frame, so its seconds label stays current.
            if (hackingIndex >= 0)
            {
                UpdateSlot(hackingIndex);
            }
        }
    }

    private void OnDailyClick()
    {
        // The controller decides whether the chest can open. Only a true result plays the
        // animation.
        if (playerController.OpenDailyChest())
        {
            StartCoroutine(OpenDailyCoroutine());
        }
        else
        {
            Debug.LogFormat("nothing Daily");
        }
    }

    private IEnumerator OpenDailyCoroutine()
    {
        playAnimation = true;
        Debug.LogFormat("Open Daily");
        dailyBonus.animator.SetTrigger("OpenChest");
        // Waits one second for the chest animation before showing the new star numbers.
        yield return new WaitForSeconds(1f);
        UpdateDaily();
        playAnimation = false;
    }

    private void UpdateDaily()
    {
        // Shows starOnDay over dailyStars. The cube is shown once the day's stars reach the
        // target.
        dailyBonus.title.text = string.Format("сегодня звезд: {0}/{1}", playerController.model.starOnDay, playerController.model.dailyStars);
        dailyBonus.cube.SetActive(playerController.model.starOnDay >= playerController.model.dailyStars);
    }

    private void OnSlotClick(int i)
    {
        // Tries to start hacking first and only then to open. A slot that can do neither just
        // logs.
        if (playerController.StartHackingChest(i))
        {
            Debug.LogFormat("Start Hacking {0}", i);
            hackingIndex = i;
        }
        else if (playerController.OpenChest(i))
        {
            StartCoroutine(OpenSlotCoroutine(i));
        }
        else
        {
            Debug.LogFormat("nothing {0}", i);
        }
    }

    private IEnumerator OpenSlotCoroutine(int i)
    {
        playAnimation = true;
        Debug.LogFormat("Open chest {0}", i);
        slotList[i].animator.SetTrigger("OpenChest");
        yield return new WaitForSeconds(1f);
        // Reloads every slot, because opening a chest can change the model's slot list.
        ReloadSlotList();
        playAnimation = false;
    }

    private void ReloadSlotList()
    {
        Debug.LogFormat("ChestSlot: {0}", playerController.model.chestSlotList.Count);
        // Reset here, then set again by UpdateSlot for any slot that still counts down.
        hackingIndex = -1;
        for (int i = 0; i < playerController.model.chestSlotList.Count; i++)
        {
            UpdateSlot(i);
        }

        // View slots beyond the model's slot count are hidden. With 2 chests and 4 views, views 2
        // and 3 are deactivated.
        for (int i = playerController.model.chestSlotList.Count; i < slotList.Length; i++)
        {
            slotList[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Locked slots show only the chest title. Unlocked slots show "opened" when CountDown is 0, or
    /// else the seconds left.
    /// </summary>
    private void UpdateSlot(int i)
    {
        if (playerController.model.chestSlotList[i].IsLocked)
        {
            slotList[i].title.text = string.Format("{0}", playerController.model.chestSlotList[i].chest.title);
        }
        else
        {
            int count = playerController.model.chestSlotList[i].CountDown;
            if (count == 0)
            {
                slotList[i].title.text = string.Format("{0} - открыт!", playerController.model.chestSlotList[i].chest.title);
            }
            else
            {
                slotList[i].title.text = string.Format("{0} - открываем {1} сек", playerController.model.chestSlotList[i].chest.title, count);
                // Marks this slot for per-frame refresh in Update.
                hackingIndex = i;
            }
        }

    }
}
