/*
 * Plain data holder pairing a position and layer with an action and a macro identifier.
 */
using System;

namespace IxreRia.BLManager.Entities
{
    public class HotKey
    {
        public HotKey()
        {
            
        }

        public Guid ID { get; set; }
        public int Position { get; set; }
        public int Layer { get; set; }
        public Action Action { get; set; }
        public Guid MacroGUID { get; set; }

    }
}
