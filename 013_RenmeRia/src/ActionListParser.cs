using System.Collections.Generic;
using IxreRia.Actions;
using IxreRia.MivoVex.ScriptEnginePlaceholder;

namespace RenmeRia
{
    /// <summary>
    /// Turns a recorded action list into the text the recorder shows: each action's readable
    /// form, separated by spaces. ColorIndex holds the segment boundaries, one per action start
    /// plus the end of the text, so each action is one colour segment.
    /// </summary>
    public class ActionListParser
    {
        public UserStringStruct UserStringFromData(ActionList actionList)
        {
            UserStringStruct result = new UserStringStruct();
            result.ColorIndex = new List<int>();
            string text = "";
            if (actionList != null)
            {
                foreach (ActionAbstract action in actionList)
                {
                    if (text.Length > 0)
                        text += " ";
                    result.ColorIndex.Add(text.Length);
                    text += action.ToReadableString();
                }
            }
            result.ColorIndex.Add(text.Length);
            result.UserString = text;
            return result;
        }
    }
}
