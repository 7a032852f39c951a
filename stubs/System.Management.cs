// Stand-in for System.Management (WMI), which the real package serves on Windows only: the one query the library
// makes, Win32_ComputerSystem, answered with the system family set through Machine.
using System.Collections.Generic;
using Quavilor.SecondScreen.Stubs;

namespace System.Management
{
    public class SelectQuery
    {
        public SelectQuery(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly SelectQuery query;

        public ManagementObjectSearcher(SelectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection collection = new ManagementObjectCollection();
            // Any other class gives an empty collection here, where WMI returns its instances. The
            // one object built holds only SystemFamily.
            if (query.ClassName == "Win32_ComputerSystem")
            {
                ManagementBaseObject computerSystem = new ManagementBaseObject();
                computerSystem.Properties["SystemFamily"] = new PropertyData { Value = Machine.SystemFamily };
                collection.Add(computerSystem);
            }
            return collection;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : List<ManagementBaseObject>
    {
    }

    public class ManagementBaseObject
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }
}
