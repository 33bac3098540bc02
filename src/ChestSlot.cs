/*
 * One chest slot that pairs a chest type with the timestamp when hacking began. It converts to and
 * from PlayerSave.ChestInProgress.
 */
using PFExtensions;

public class ChestSlot
{
    public readonly ChestTypeData chest;
    public int startHackingTime;

    public ChestSlot(ChestTypeData chestType)
    {
        chest = chestType;
    }

    public ChestSlot(PlayerSave.ChestInProgress chestProgress)
    {
        // An unknown id is logged and leaves chest null, but the stamp is still restored.
        if (!ChestTypeData.chestDic.TryGetValue(chestProgress.id, out chest))
        {
            Debug.LogErrorFormat("ChestSlot: can't find ChestData id {0} {1}", chestProgress.id, chestProgress.stamp);
        }
        startHackingTime = chestProgress.stamp;
    }

    public PlayerSave.ChestInProgress Save()
    {
        return new PlayerSave.ChestInProgress
        {
            id = chest.id,
            stamp = startHackingTime
        };
    }

    /// <summary>
    /// A stamp of zero or less means hacking never started.
    /// </summary>
    public bool IsLocked { get { return startHackingTime <= 0; } }
    public bool IsHacking { get { return startHackingTime > 0; } }
    public int CountDown
    {
        get
        {
            // Returns 0 when hacking has not started.
            if (startHackingTime == 0)
            { return 0; }

            var now = PFExtension.GetTimestamp();

            // With start 1000, time 60 and now 1030, the result is 30. From now 1060 onward, the
            // result is 0.
            if (now > startHackingTime + chest.time)
            {
                return 0;
            }

            return startHackingTime + chest.time - now;
        }
    }
}
