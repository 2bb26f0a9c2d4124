/*
 * Contract for an editable action holder: its action lists, display styling (colors, font family,
 * size, style, weight), name, tooltip, a dirty flag and an ActionStateEnum state, all read-write.
 */
using System.Drawing;
using IxreRia.Actions;

namespace IxreRia.BLManager.Entities
{
    public interface IEditableActionCollection
    {
        ActionListCollection ActionLists { get; set; }
        Color BackgroundColor { get; set; }
        FontFamily FontFamily { get; set; }
        double FontSize { get; set; }
        FontStyle FontStyle { get; set; }
        FontWeightEnum FontWeight { get; set; }
        Color ForeColor { get; set; }
        string Name { get; set; }
        string ToolTip { get; set; }
        bool IsDirty { get; set; }
        ActionStateEnum State { get; set; }
    }
}
