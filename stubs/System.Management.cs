// Stand-in for WMI (System.Management), which Linux can't host: WmiMonitorID (root\WMI) holds the monitors of WindowsApi.c.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class PropertyData
    {
        public String Name { get; set; }
        public Object Value { get; set; }
    }

    public class ManagementBaseObject
    {
        public IEnumerable<PropertyData> Properties { get; set; }
    }

    public class ManagementObjectSearcher
    {
        static readonly String[] Names = { "ManufacturerName", "ProductCodeID", "SerialNumberID", "UserFriendlyName" };
        static readonly String[][] WmiMonitorID =
        {
            new[] { "DISPLAY\\ABC1234\\5&1a2b3c&0&UID4352_0", "2024", "ABC", "1234", "SN0001", "ABC Monitor 24" },
            new[] { "DISPLAY\\DEF5678\\5&1a2b3c&0&UID4353_0", "2025", "DEF", "5678", "SN0002", "DEF View 27" }
        };

        readonly Boolean _held;

        /// <summary>
        /// Only the root\WMI query "SELECT * FROM WmiMonitorID" gets objects here, from a fixed
        /// two-row table. Any other scope or query gives none, unlike System.Management, which runs
        /// the query against WMI.
        /// </summary>
        public ManagementObjectSearcher(String scope, String queryString)
        {
            _held = scope.Equals("root\\WMI", StringComparison.OrdinalIgnoreCase)
                && queryString.Equals("SELECT * FROM WmiMonitorID", StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerable<ManagementBaseObject> Get()
        {
            return WmiMonitorID.Where(monitor => _held).Select(monitor => new ManagementBaseObject
            {
                Properties = Names.Select((name, i) => new PropertyData { Name = name, Value = monitor[i + 2].PadRight(16, '\0').Select(c => (UInt16)c).ToArray() })
                    .Append(new PropertyData { Name = "InstanceName", Value = monitor[0] })
                    .Append(new PropertyData { Name = "YearOfManufacture", Value = UInt16.Parse(monitor[1]) }).ToArray()
            }).ToArray();
        }
    }
}
