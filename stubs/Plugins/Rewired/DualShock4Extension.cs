// Stand-in for Rewired.ControllerExtensions (Rewired): the project only names its namespace.
namespace Rewired.ControllerExtensions
{
    public class DualShock4Extension
    {
    }
}
