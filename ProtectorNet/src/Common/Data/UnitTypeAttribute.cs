/*
 * Attribute that tags a member with a UnitTypes value and integer Step and Base settings, both of
 * which default to 1.
 */
using System;

namespace ProtectorNet.Common.Data
{
    public class UnitTypeAttribute : Attribute
    {
        public int Step { get; set; }
        public int Base { get; set; }
        public UnitTypes UnitType { get; set; }

        public UnitTypeAttribute(UnitTypes type, int step = 1, int numericBase = 1)
        {
            UnitType = type;
            Step = step;
            Base = numericBase;
        }
    }
}
