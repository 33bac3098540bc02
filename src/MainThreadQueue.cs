/*
 * Lets another thread hand work to the Unity main thread: Execute appends an action to a locked
 * list, and Update drains that list each frame in insertion order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MainThreadQueue : MonoBehaviour
{
    System.Object sync = new System.Object();
    List<Action> actions = new List<Action>();

    // Update is called once per frame
    void Update()
    {
        lock (sync)
        {
            // Actions run while the lock is held, so Execute calls from other threads wait until
            // the whole batch has finished.
            while (actions.Count > 0)
            {
                Action action = actions[0];
                actions.RemoveAt(0);
                action.Invoke();
            }
        }
    }

    public void Execute(Action action)
    {
        lock (sync)
        {
            actions.Add(action);
        }

        // After queuing, the caller is blocked for up to 100 seconds, or until its thread is
        // interrupted; the interrupt exception is swallowed.
        try
        {
            System.Threading.Thread.Sleep(100000);
        }
        catch (System.Threading.ThreadInterruptedException)
        {
        }
        finally
        {

        }
    }
}
