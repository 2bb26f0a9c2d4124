/*
 * Plain pair of an int and a Guid held in public fields.
 */
using System;

namespace IxreRia.Utils
{
    public struct IntGuidStructure
    {
        public int i;
        public Guid g;
    } 

}
