/*
 * Runs a WMI query for every instance of a table and turns each instance's properties into name,
 * value and type strings, one ItemProperties list per instance. Array values are joined with
 * commas and split back into ValueArray. A null value becomes the text "NULL" with type object.
 * ItemProperties then finds entries by name, replacing or appending them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace IXVEVO.Vision.HW.PCim
{
    public class PropertyItem
    {
        public PropertyItem(String name, String value, String type, Boolean isArray)
        {
            Name = name;
            Value = value;
            Type = type;
            // Empty entries are dropped, so "1,,2" gives two items and an empty value gives an
            // empty array rather than null.
            ValueArray = isArray ? value.Split(',', StringSplitOptions.RemoveEmptyEntries) : null;
        }

        public String Name { get; }
        public String Value { get; }
        public String Type { get; }
        public String[] ValueArray { get; }
    }

    public class ItemProperties : List<PropertyItem>
    {
        public String GetValueByName(String name)
        {
            // The first entry with that name wins; a missing name gives String.Empty, never null.
            return Find(current => current.Name == name)?.Value ?? String.Empty;
        }

        public void UpdateOrAdd(PropertyItem item)
        {
            // An item whose name is already present replaces the first such entry in place,
            // keeping list order; otherwise it is appended.
            Int32 index = FindIndex(current => current.Name == item.Name);
            if (index < 0)
            {
                Add(item);
            }
            else
            {
                this[index] = item;
            }
        }
    }

    public class CIMProvider
    {
        /// <summary>
        /// Maps value types to C# keywords; any type not listed keeps its .NET name, so a UInt32
        /// value gets type "UInt32".
        /// </summary>
        static readonly Dictionary<Type, String> CSharpTypeNames = new Dictionary<Type, String>
        {
            { typeof(String), "string" }, { typeof(Boolean), "bool" }, { typeof(Byte), "byte" }, { typeof(UInt16), "ushort" }
        };

        public IList<ItemProperties> GetItemPropertiesListFromTable(String table, String nameSpace)
        {
            IList<ItemProperties> itemPropertiesList = new List<ItemProperties>();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(nameSpace, "SELECT * FROM " + table);
            foreach (ManagementBaseObject instance in searcher.Get())
            {
                ItemProperties itemProperties = new ItemProperties();
                foreach (PropertyData property in instance.Properties)
                {
                    itemProperties.Add(ToPropertyItem(property.Name, property.Value));
                }
                itemPropertiesList.Add(itemProperties);
            }
            return itemPropertiesList;
        }

        static PropertyItem ToPropertyItem(String name, Object value)
        {
            // The cast is taken before the null check; for null it also gives null, and that case
            // returns next.
            Array array = value as Array;
            if (value == null)
            {
                return new PropertyItem(name, "NULL", "object", false);
            }
            // For arrays the element type names the property, so a UInt16[] value gets type
            // "ushort[]".
            Type type = array == null ? value.GetType() : value.GetType().GetElementType();
            String typeName = CSharpTypeNames.TryGetValue(type, out String cSharpName) ? cSharpName : type.Name;
            // An array such as ushort[] { 65, 66 } becomes Value "65,66", Type "ushort[]" and
            // ValueArray { "65", "66" }.
            return array == null ? new PropertyItem(name, Convert.ToString(value), typeName, false)
                : new PropertyItem(name, String.Join(",", array.Cast<Object>()), typeName + "[]", true);
        }
    }
}
