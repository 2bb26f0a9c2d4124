/*
 * Generic editor contract: load, create, save and validate items, raising OnChange.
 */
using System;

namespace IxreRia
{
    public interface IEditor<TItemType>
    {
        event EventHandler OnChange;
        void Load(TItemType item);
        TItemType Create();
        TItemType Save();
        bool IsValid();
    }

}
