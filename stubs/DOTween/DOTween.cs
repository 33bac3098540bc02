// Stand-in for DOTween (DG.Tweening): src only imports the namespace, so this is its one type.
namespace DG.Tweening
{
    public static class DOTween
    {
    }
}
