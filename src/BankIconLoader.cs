/// <summary>
/// Looks up a bank icon sprite by the type id's text; when none is found it logs an error and
/// returns a new empty Sprite.
/// </summary>
public static class BankIconLoader
{
    public static UnityEngine.Sprite GetSprite(int typeId)
    {
        var sprite = Main.Instance.Sprites.GetBankIconSprite(typeId.ToString());

        if (sprite == null)
        {
            UnityEngine.Debug.LogErrorFormat("there is no sprite with path {0}", typeId);
            return new UnityEngine.Sprite();
        }

        return sprite;
    }
}
