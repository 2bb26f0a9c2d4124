/*
 * Tracks an indentation depth that ToString renders as that many tab characters.
 */
using System;

namespace Utilities
{
    public class Tabs
    {
        private int level;

        public Tabs() {}
    
        public void Add()
        {
            level++;
        }

        public void Remove()
        {
            // Keeps the level non-negative: Add, Add, Remove leaves "\t", and Remove at zero
            // throws.
            if (level <= 0)
                throw new Exception("Tabs level cannot be lower than zero.");
            level--;
        }

        public override string ToString()
        {
            string s = "";
            for (int i = 0; i < level; i++) 
                s += "\t";
            return s;
        }
    }
}
