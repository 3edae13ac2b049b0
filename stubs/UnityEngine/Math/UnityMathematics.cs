// Stand-in for Unity.Mathematics: the game only names the namespace.
namespace Unity.Mathematics
{
    public static class math
    {
    }
}
