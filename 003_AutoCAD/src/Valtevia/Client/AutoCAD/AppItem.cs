/*
 * Describes an application by name and version, starting unlicensed, and identifies it by a
 * combined name-version key.
 */
using System;

namespace Valtevia.Client.AutoCAD
{
    public class AppItem
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public bool IsLicensed { get; set; }

        public AppItem(string name, string version)
        {
            Name = name; Version = version;
            IsLicensed = false;
        }

        public bool IsEquals(AppItem other)
        {
            if (GetFullName() == other.GetFullName()) return true;
            return false;
        }

        public string GetFullName()
        {
            // For name A and version 1, the key is A__1.
            return $"{Name}__{Version}";
        }
    }
}
