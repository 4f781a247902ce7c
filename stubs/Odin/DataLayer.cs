// Stand-in for Odin Inspector (Sirenix.OdinInspector): the inspector attributes and the dropdown
// list that the game's configs use. Attributes only shape the editor's inspector, so at run time
// they hold their arguments and do nothing.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class BoxGroupAttribute : Attribute
    {
        public BoxGroupAttribute(string group) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HideLabelAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HorizontalGroupAttribute : Attribute
    {
        public float LabelWidth, Width, PaddingLeft, PaddingRight, MarginLeft, MarginRight;
        public HorizontalGroupAttribute(string group) { }
        public HorizontalGroupAttribute(string group, float width) { Width = width; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class DisableInEditorModeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ListDrawerSettingsAttribute : Attribute
    {
        public int NumberOfItemsPerPage;
        public bool DraggableItems;
    }

    /// <summary>The values an inspector dropdown offers.</summary>
    public class ValueDropdownList<T> : List<T> { }
}
