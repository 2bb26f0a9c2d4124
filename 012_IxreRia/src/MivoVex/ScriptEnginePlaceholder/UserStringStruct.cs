/*
 * Pairs a string with a list of integer color indexes.
 */
using System;
using System.Collections.Generic;

namespace IxreRia.MivoVex.ScriptEnginePlaceholder
{
    public struct UserStringStruct
    {
        public List<int> ColorIndex;
        public String UserString;
    }
}
