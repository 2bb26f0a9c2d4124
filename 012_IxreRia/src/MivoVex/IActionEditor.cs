/*
 * Editor of ActionAbstract items that also reports a template name and editor type.
 */
using IxreRia.Actions;
using System;

namespace IxreRia.MivoVex
{
    public interface IActionEditor : IEditor<ActionAbstract>
    {
        string GetActionTemplateName();
        Type GetEditorType();
    }
}
