/*
 * Holds what decoding one method body produces: the instruction list, Label items by id, the label
 * and exception helpers used while decoding, and the source body and file. MethodBodyDisassembler
 * fills it, and ControlFlowGraph reads its list and Abc.
 */
using System;
using System.Collections.Generic;
using SwfLibrary.Abc;
using SwfPostprocessor.Dissassembler.Utils;
using SwfPostprocessor.UnityCompiler.InstructionList;
using SwfPostprocessor.UnityCompiler.Util;

namespace SwfPostprocessor.UnityCompiler.Disassembler
{
    public class DisassembledMethodBody
    {
        public List<InstructionListItem> InstructionListItems;

        public Dictionary<String, Label> Labels;

        public LabelUtil LabelUtil;

        public MethodBodyInfo Body;

        public Abc46 Abc;

        public AsExceptionUtil AsExceptionUtil;

        public DisassembledMethodBody(MethodBodyInfo bodyInfo, Abc46 abc)
        {
            Body = bodyInfo;
            Abc = abc;

            InstructionListItems = new List<InstructionListItem>();
            Labels = new Dictionary<string, Label>();

            LabelUtil = new LabelUtil();
            AsExceptionUtil = new AsExceptionUtil();
        }

        /// <summary>
        /// Clears and drops every collection and reference; afterwards each field is null, so any
        /// further use of this object fails.
        /// </summary>
        public void Dispose()
        {
            Body = null;
            Abc = null;

            Labels.Clear();
            Labels = null;

            LabelUtil.Clear();
            LabelUtil = null;

            InstructionListItems.Clear();
            InstructionListItems = null;
            
            AsExceptionUtil.Clear();
            AsExceptionUtil = null;
        }
    }
}
