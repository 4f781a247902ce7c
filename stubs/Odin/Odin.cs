// Stand-in for Odin Inspector (Sirenix.OdinInspector): editor attributes, which do nothing at run
// time, and ValueDropdownList (a list of text/value pairs for an inspector dropdown).
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowInInspectorAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HideLabelAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class DisableInEditorModeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ButtonAttribute : Attribute
    {
        public string Name;
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { Name = name; }
    }

    public abstract class PropertyGroupAttribute : Attribute
    {
        public string GroupID;
        protected PropertyGroupAttribute(string groupId) { GroupID = groupId; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class BoxGroupAttribute : PropertyGroupAttribute
    {
        public bool ShowLabel = true;
        public BoxGroupAttribute(string group = "_DefaultBoxGroup", bool showLabel = true) : base(group) { ShowLabel = showLabel; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HorizontalGroupAttribute : PropertyGroupAttribute
    {
        public float Width, LabelWidth, PaddingLeft, PaddingRight, MarginLeft, MarginRight;
        public HorizontalGroupAttribute(string group = "_DefaultHorizontalGroup", float width = 0f) : base(group) { Width = width; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ListDrawerSettingsAttribute : Attribute
    {
        public int NumberOfItemsPerPage;
        public bool DraggableItems = true;
    }

    public interface IValueDropdownItem
    {
        string GetText();
        object GetValue();
    }

    public struct ValueDropdownItem<T> : IValueDropdownItem
    {
        public string Text;
        public T Value;
        public ValueDropdownItem(string text, T value) { Text = text; Value = value; }
        public string GetText() => Text;
        public object GetValue() => Value;
        public override string ToString() => Text ?? Value?.ToString() ?? "";
    }

    /// <summary>Text/value pairs; Add(value) uses the value's text.</summary>
    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(string text, T value) => Add(new ValueDropdownItem<T>(text, value));
        public void Add(T value) => Add(new ValueDropdownItem<T>(value?.ToString(), value));
    }
}
namespace Sirenix.Serialization { public static class SerializationStandIn { } }
