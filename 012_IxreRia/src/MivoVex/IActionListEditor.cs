/*
 * Contract for editing a pair of action lists, press and release; Save returns both through out
 * parameters, alongside validity checks and a focus hook.
 */
using IxreRia.Actions;
using System;

namespace IxreRia.MivoVex
{
    public interface IActionListEditor
    {
        event EventHandler OnStateChange;
        void ShowActionList(ActionList actionsPress,  ActionList actionsRelease, bool doubleAction);
        void Save(out ActionList actionsPress, out ActionList actionsRelease);
        bool IsValidSaveState();
        bool IsDataValidForSwitching();
        void SetInitialFocus();

    }
}
