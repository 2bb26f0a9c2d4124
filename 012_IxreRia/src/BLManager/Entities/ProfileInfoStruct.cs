using System;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Light listing entry for a (master) profile, without its mappings.
    /// </summary>
    public struct ProfileInfoStruct
    {
        public Guid ID;
        public string Name;
        public ProfileStateEnum State;
        public ProfileDisplayTypeEnum DisplayType;
    }
}
