// Stand-ins for WinRT's Windows.Management.Deployment.PackageManager and the Package it returns (the packages put on
// the PC through Machine), and Windows.ApplicationModel.Resources.ResourceLoader (reads Strings/<culture>/Resources.resw
// beside the program, en-US when the culture has none).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Quavilor.SecondScreen.Stubs;
using Windows.ApplicationModel;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public class PackageId
    {
        public PackageVersion Version { get; internal set; }
    }

    public class Package
    {
        public PackageId Id { get; internal set; }
    }
}

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        /// <summary>
        /// userSecurityId is ignored: every package put through Machine under the family name is
        /// returned, whereas Windows looks only at the user that id names, an empty id meaning the
        /// current user.
        /// </summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName)
        {
            return Machine.Packages.Where(x => x.Key == packageFamilyName)
                .Select(x => new Package { Id = new PackageId { Version = x.Value } }).ToList();
        }
    }
}

namespace Windows.ApplicationModel.Resources
{
    public class ResourceLoader
    {
        private readonly XDocument resources;

        private ResourceLoader(XDocument resources)
        {
            this.resources = resources;
        }

        public static ResourceLoader GetForViewIndependentUse()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Strings", CultureInfo.CurrentUICulture.Name, "Resources.resw");
            if (!File.Exists(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, "Strings", "en-US", "Resources.resw");
            }
            return new ResourceLoader(XDocument.Load(path));
        }

        public string GetString(string resource)
        {
            XElement data = resources.Root.Elements("data").FirstOrDefault(x => (string)x.Attribute("name") == resource);
            return (string)data?.Element("value") ?? string.Empty;
        }
    }
}
