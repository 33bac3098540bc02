// Stand-in for namespaces that src only imports (Unity engine): one real type each, so that the using directives compile.
namespace UnityEngine.AI
{
    // Path finding is not used; an empty component.
    public class NavMeshAgent : Behaviour
    {
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }
}
