// Stand-in for the namespaces UnityEngine.Assertions and UnityEngine.Profiling: the game only names them in using directives.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}
