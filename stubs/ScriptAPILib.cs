// Stand-in for the vendor's ScriptAPILib COM library: script utilities. The check list opens no
// window and answers as a user who presses OK at once.
using System.Collections.Generic;

namespace ScriptAPILib
{
    public interface IScriptHost
    {
        object Evaluate(string expression, double timeout);
    }

    public interface IScriptUtilities
    {
        object ShowCheckList(string title, string text, object columnWidths, object rows, object checkedRows, bool multiSelect, string caption);
    }

    public class CoScriptUtilities : IScriptUtilities
    {
        // rows holds a name and a second-column text per row; the answer is the names of the
        // ticked rows joined by '|', "" when none is ticked.
        public object ShowCheckList(string title, string text, object columnWidths, object rows, object checkedRows, bool multiSelect, string caption)
        {
            string[] cells = (string[])rows;
            List<string> names = new List<string>();
            foreach (uint row in (uint[])checkedRows ?? new uint[0])
                names.Add(cells[2 * row]);
            return string.Join("|", names);
        }
    }

    public class CoScriptUtilitiesClass : CoScriptUtilities
    {
    }
}
