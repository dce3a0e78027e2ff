using System;
using JalviFen.Enums;

namespace JalviFen
{
    /// <summary>
    /// A paired machine as kept in the settings (JSON). The constructor's parameter names match
    /// the properties, so the JSON reads back through it.
    /// </summary>
    public class CoupledPrirozo
    {
        public string Name { get; set; }
        public Guid Id { get; }
        public ulong Password { get; }
        public FirmwareVersions Version { get; set; }
        public Products Product { get; }

        public CoupledPrirozo(string name, Guid id, ulong password, FirmwareVersions version, Products product)
        {
            Name = name;
            Id = id;
            Password = password;
            Version = version;
            Product = product;
        }
    }
}
