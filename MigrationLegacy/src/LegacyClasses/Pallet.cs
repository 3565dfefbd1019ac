using System;

namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// A class representing all the properties of the Pallets db table
    /// </summary>
    [Serializable]
    public class Pallet
    {
        public int ChildPalletID { get; set; }
        public int ParentPalletID { get; set; }
    }
}
