/*
 * Declares NodeCommonTool as a SceneSingleton subclass with no members of its own.
 */
namespace Rift.NodeCommonTool
{
    public class NodeCommonTool : SceneSingleton<NodeCommonTool>
    {
    }
}
