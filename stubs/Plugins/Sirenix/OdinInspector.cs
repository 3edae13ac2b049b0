// Stand-in for Sirenix.OdinInspector (Odin Inspector): the inspector attributes the game puts on its fields and ValueDropdownList; there is no inspector here, so their arguments are taken and not kept.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition, bool animate = true) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HideIfAttribute : Attribute
    {
        public HideIfAttribute(string condition, bool animate = true) { }
    }

    public class TitleAttribute : Attribute
    {
        public TitleAttribute(string title, string subtitle = null, bool horizontalLine = true, bool bold = true) { }
    }

    public class ReadOnlyAttribute : Attribute { }

    public class ShowInInspectorAttribute : Attribute { }

    public class OnValueChangedAttribute : Attribute
    {
        public OnValueChangedAttribute(string action, bool includeChildren = false) { }
    }

    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string name) { }
    }

    // the values an inspector dropdown offers
    public class ValueDropdownList<T> : List<T>
    {
    }
}
