// Stand-in for the host's property grid library: the help and grid attributes that src/ puts on
// its properties. The Localizable… attributes read their text from the named resource.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace torneTec.Visualization
{
    public class HelpIDAttribute : Attribute
    {
        public HelpIDAttribute(int helpID)
        {
            HelpID = helpID;
        }

        public int HelpID { get; }
    }
}

namespace torneTec.Visualization.PropertyGrid
{
    internal static class LocalizedText
    {
        public static string Get(string key, string baseName, string assemblyName)
        {
            try
            {
                return Get(key, new ResourceManager(baseName, Assembly.Load(assemblyName)));
            }
            catch (System.IO.IOException)
            {
                return key;
            }
        }

        public static string Get(string key, ResourceManager resources)
        {
            try
            {
                return resources.GetString(key) ?? key;
            }
            catch (MissingManifestResourceException)
            {
                return key;
            }
        }
    }

    public class LocalizableDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizableDisplayNameAttribute(string key, string baseName, string assemblyName)
            : base(LocalizedText.Get(key, baseName, assemblyName))
        {
        }

        public LocalizableDisplayNameAttribute(string key, Type resourceClass)
            : base(LocalizedText.Get(key, new ResourceManager(resourceClass)))
        {
        }
    }

    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        public LocalizableDescriptionAttribute(string key, string baseName, string assemblyName)
            : base(LocalizedText.Get(key, baseName, assemblyName))
        {
        }

        public LocalizableDescriptionAttribute(string key, Type resourceClass)
            : base(LocalizedText.Get(key, new ResourceManager(resourceClass)))
        {
        }
    }

    public class LocalizableCategoryAttribute : CategoryAttribute
    {
        public LocalizableCategoryAttribute(string key, string baseName, string assemblyName, int sortOrder)
            : base(LocalizedText.Get(key, baseName, assemblyName))
        {
            SortOrder = sortOrder;
        }

        public int SortOrder { get; }
    }

    public class SortOrderAttribute : Attribute
    {
        public SortOrderAttribute(int sortOrder)
        {
            SortOrder = sortOrder;
        }

        public int SortOrder { get; }
    }

    public class DependencyInvokeBindingAttribute : Attribute
    {
        public DependencyInvokeBindingAttribute(string propertyName, object enabledValue)
        {
            PropertyName = propertyName;
            EnabledValue = enabledValue;
        }

        public string PropertyName { get; }
        public object EnabledValue { get; }
    }

    public class DependencyMasterAttribute : Attribute
    {
        public DependencyMasterAttribute(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class DependencyBindingsAttribute : Attribute
    {
        public DependencyBindingsAttribute(string masterId, bool enabledValue)
        {
            MasterId = masterId;
            EnabledValue = enabledValue;
        }

        public string MasterId { get; }
        public bool EnabledValue { get; }
    }

    public class UnitAttribute : Attribute
    {
        public UnitAttribute(string unit)
        {
            Unit = unit;
        }

        public string Unit { get; }
    }

    public enum DisplayFormat { Hex, Hexadecimal }

    public class DisplayFormatAttribute : Attribute
    {
        public DisplayFormatAttribute(DisplayFormat format)
        {
            Format = format;
        }

        public DisplayFormat Format { get; }
    }

    public class EditControlCellAttribute : Attribute
    {
        public EditControlCellAttribute(Type controlType)
        {
            ControlType = controlType;
        }

        public Type ControlType { get; }
    }

    public class OwnerDrawCellAttribute : Attribute
    {
        public OwnerDrawCellAttribute(Type cellType)
        {
            CellType = cellType;
        }

        public Type CellType { get; }
    }

    public enum ExpandableStyle { Editable, ReadOnly }

    public class ExpandableStyleAttribute : Attribute
    {
        public ExpandableStyleAttribute(ExpandableStyle style)
        {
            Style = style;
        }

        public ExpandableStyle Style { get; }
    }
}
