// A small replacement for the Mod Configuration Menu v2 (MBOptionScreen): the settings base and
// the attributes that the mod uses. The menu itself, which reads the attributes, is not rebuilt.
using System;

namespace MBOptionScreen.Settings
{
    public abstract class AttributeSettings<T> where T : AttributeSettings<T>, new()
    {
        // One settings object per type, made on first use and kept for the process
        public static T Instance { get; } = new T();
        public abstract string ModName { get; }
        public abstract string ModuleFolderName { get; }
        public abstract string Id { get; set; }
    }
}

namespace MBOptionScreen.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingPropertyGroupAttribute : Attribute
    {
        public SettingPropertyGroupAttribute(string groupName)
        {
        }
        public int Order { get; set; }
        public bool IsMainToggle { get; set; }
    }
}

namespace MBOptionScreen.Attributes.v2
{
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class SettingPropertyAttribute : Attribute
    {
        public int Order { get; set; }
        public bool RequireRestart { get; set; }
        public string HintText { get; set; }
    }

    public class SettingPropertyBoolAttribute : SettingPropertyAttribute
    {
        /// <summary>
        /// The display name is dropped here; MCM's attribute keeps it for the menu to show.
        /// </summary>
        public SettingPropertyBoolAttribute(string displayName)
        {
        }
    }

    public class SettingPropertyIntegerAttribute : SettingPropertyAttribute
    {
        public SettingPropertyIntegerAttribute(string displayName, int minValue, int maxValue, string valueFormat)
        {
        }
    }

    public class SettingPropertyFloatingIntegerAttribute : SettingPropertyAttribute
    {
        public SettingPropertyFloatingIntegerAttribute(string displayName, float minValue, float maxValue, string valueFormat)
        {
        }
    }
}
