/*
 * Writes instruction-list items as text, one line each: labels, exception markers, lookup switches
 * and commands with their operands, string and multiname operands by name from the constant pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SwfLibrary.Abc;
using SwfLibrary.Types;
using SwfPostprocessor.UnityCompiler.InstructionList;
using SwfPostprocessor.UnityCompiler.Util;

namespace SwfPostprocessor.UnityCompiler.Assembler
{
    public static class InstructionListPrinter
    {
        /// <summary>
        /// Prints the items from index from to index to, both included and clamped to the list.
        /// </summary>
        public static void PrintFromTo(List<InstructionListItem> list, Abc46 abc, int from, int to)
        {
            // With ten items, from -3 and to 100 print items 0 to 9. An empty list, or a from
            // above to, prints nothing.
            for (var i = Math.Max(from, 0); i <= Math.Min(to, list.Count - 1); i++)
            {
                Console.WriteLine(FormatItem(list[i], abc));
            }
        }

        public static string FormatItem(InstructionListItem item, Abc46 abc)
        {
            var label = item as Label;
            if (label != null)
            {
                return label.Identifier + ":";
            }

            var exception = item as AsExceptionMarkerItem;
            if (exception != null)
            {
                // All markers at one address share a line, for example "    ; exception From 0,
                // Target 1".
                return "    ; exception " + string.Join(", ", exception.Markers.Select(m => m.Type + " " + m.Id));
            }

            var lookupSwitch = item as LookupSwitchMarkerItem;
            if (lookupSwitch != null)
            {
                return "    lookupswitch default " + lookupSwitch.DefaultLabelId + " cases " +
                       string.Join(" ", lookupSwitch.Labels);
            }

            // Any item that is not a label, an exception marker or a lookupswitch marker is taken
            // as a command; any other item type makes this cast throw InvalidCastException.
            var command = (Avm2Command) item;
            var operands = command.Parameters.Select((p, i) => FormatOperand(p, command.Format.Operands, i, abc));
            // TrimEnd drops the space that a command with no operands would leave after its
            // mnemonic.
            return ("    " + OpCodeUtils.GetName(command.OpCodeAsEnum) + " " + string.Join(" ", operands)).TrimEnd();
        }

        /// <summary>
        /// Operands line up with the format string by index. Only U30 values are looked up: 'm'
        /// gives a multiname name, 't' a quoted constant-pool string, and any other letter the
        /// number. Other parameter types, and parameters past the end of the format string, print
        /// through ToString.
        /// </summary>
        private static string FormatOperand(object parameter, string operands, int index, Abc46 abc)
        {
            if (!(parameter is U30) || index >= operands.Length)
            {
                return parameter.ToString();
            }

            var value = ((U30) parameter).Value;
            switch (operands[index])
            {
                case 'm':
                    return abc.GetMultinameName(value);
                case 't':
                    return "\"" + abc.GetString(value) + "\"";
                default:
                    return value.ToString();
            }
        }
    }
}
