// Stand-in for Sirenix.OdinInspector (Odin Inspector): inspector attributes and ValueDropdownList, no editor behaviour.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        public string Condition;
        public object Value;
        public bool Animate;
        public ShowIfAttribute(string condition, bool animate = true) { Condition = condition; Animate = animate; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HideIfAttribute : Attribute
    {
        public string Condition;
        public object Value;
        public bool Animate;
        public HideIfAttribute(string condition, bool animate = true) { Condition = condition; Animate = animate; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TitleAttribute : Attribute
    {
        public string Title;
        public string Subtitle;
        public bool Bold;
        public bool HorizontalLine;
        public TitleAttribute(string title, string subtitle = null, bool horizontalLine = true, bool bold = true)
        {
            Title = title; Subtitle = subtitle; HorizontalLine = horizontalLine; Bold = bold;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class ShowInInspectorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class OnValueChangedAttribute : Attribute
    {
        public string Action;
        public bool IncludeChildren;
        public OnValueChangedAttribute(string action, bool includeChildren = false) { Action = action; IncludeChildren = includeChildren; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public string Name;
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { Name = name; }
    }

    public class ValueDropdownItem<T>
    {
        public string Text;
        public T Value;
        public ValueDropdownItem(string text, T value) { Text = text; Value = value; }
        public override string ToString() { return Text ?? (Value == null ? "" : Value.ToString()); }
    }

    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(T value) { Add(new ValueDropdownItem<T>(value == null ? "" : value.ToString(), value)); }
    }
}
