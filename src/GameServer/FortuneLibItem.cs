/*
 * A fortune entry with separate drop lists for freeSpin and paySpin.
 */
namespace GameServer
{
    [System.Serializable]
	public class FortuneLibItem
	{
        public int id;
        public string title;
        public DropLibItem[] freeSpin;
        public DropLibItem[] paySpin;
    }
}
