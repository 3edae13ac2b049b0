// Gameplay names these entries in RiftAnalytics.Events; Entries.cs declares them globally
namespace RiftAnalytics.Events
{
    public class start_node : global::start_node { public start_node(bool _bEmptyArgument) : base(_bEmptyArgument) { } }

    public class select_dialogue_option : global::select_dialogue_option { public select_dialogue_option(int _iOption) : base(_iOption) { } }
}
