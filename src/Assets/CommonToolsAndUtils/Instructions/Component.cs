/*
 * Declares an empty serializable class inside the Instructions namespace.
 */
namespace Instructions
{
    [System.Serializable]
    public class Component
    {
    }
}
