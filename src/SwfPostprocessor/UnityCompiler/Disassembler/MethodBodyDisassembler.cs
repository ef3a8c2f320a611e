/*
 * Decodes one method body's bytecode into an instruction list in a single forward pass. At each
 * instruction address the existing-label pass may first insert a Label, then any exception marker
 * item for that address is added, then the decoded command goes to the converters in order until
 * one claims it. The read position lives in CurrentCode and CurrentCodeAddr, so an instance
 * decodes one body at a time.
 */
using System;
using System.Collections.Generic;
using SwfLibrary.Abc;
using SwfPostprocessor.Dissassembler.Utils;
using SwfPostprocessor.UnityCompiler.Disassembler.InstructionDisassembler;
using SwfPostprocessor.UnityCompiler.InstructionList;
using SwfPostprocessor.UnityCompiler.Translation;
using SwfPostprocessor.UnityCompiler.Util;

namespace SwfPostprocessor.UnityCompiler.Disassembler
{
    public class MethodBodyDisassembler
    {
        public MethodBodyDisassembler()
        {
            _existingLabelDisassembler = new ExistingLabelDisassembler(this);
            // Order matters: the first converter returning true wins, so the catch-all
            // NoChangeDisassembler must stay last.
            Converters = new List<InstructionDisassembler.InstructionDisassembler>
                             {
                                 new JumpDisassembler(this),
                                 new LabelDisassembler(this),
                                 new LookupSwitchDisassembler(this),
                                 new NoChangeDisassembler(this),
                             };
        }

        // DEBUG ==========
        public static int CurrentBodyIndex;
        // ==================

        public uint CommandCount;

        protected List<InstructionDisassembler.InstructionDisassembler> Converters;

        public byte[] CurrentCode;

        public uint CurrentCodeAddr;

        public uint Length;

        private readonly ExistingLabelDisassembler _existingLabelDisassembler;

        public DisassembledMethodBody Disassemble(MethodBodyInfo body, Abc46 abc)
        {
            var parsedBody = new DisassembledMethodBody(body, abc);
            // Exception markers are registered before the pass so they can be looked up by address
            // as each command is reached.
            parsedBody.AsExceptionUtil.AddMarkersForBody(body);

            CurrentCode = body.Code;
            CurrentCodeAddr = 0;
            Length = (uint) CurrentCode.Length;

            while (CurrentCodeAddr < Length)
            {
                // The start address is kept before MoveToNextCommand moves past opcode and
                // operands; labels, markers and branch offsets are all based on it.
                var commandAddress = CurrentCodeAddr;
                var command = MoveToNextCommand();

                // Called outside the converter loop because it only inserts a Label ahead of the
                // command and never consumes it.
                _existingLabelDisassembler.CheckAndParse(commandAddress, command, parsedBody.InstructionListItems,
                                                         parsedBody.Labels, parsedBody.LabelUtil);

                // Marker items land after any Label for this address and before the command
                // itself.
                if (parsedBody.AsExceptionUtil.HasExceptions)
                {
                    var markers = parsedBody.AsExceptionUtil.GetMarkersFor(commandAddress);
                    
                    if (markers != null)
                    {
                        var exc = new AsExceptionMarkerItem {Markers = markers};
                        parsedBody.InstructionListItems.Add(exc);
                    }
                }

                foreach (var converter in Converters)
                {
                    if (converter.CheckAndParse(commandAddress, command, parsedBody.InstructionListItems,
                                                parsedBody.Labels, parsedBody.LabelUtil))
                    {
                        break;
                    }
                }
            }
            
            return parsedBody;
        }

        /// <summary>
        /// Decodes the opcode at CurrentCodeAddr, then ReadParameters reads the operands and
        /// returns the bytes it consumed, which moves CurrentCodeAddr to the next instruction; an
        /// unknown opcode ends decoding with an exception.
        /// </summary>
        public Avm2Command MoveToNextCommand()
        {
            var command = Translator.ToCommand(CurrentCode[CurrentCodeAddr++]);
            if (command == null)
            {
                throw new Exception("Unknown opcode detected.");
            }

            CurrentCodeAddr += command.ReadParameters(CurrentCode, CurrentCodeAddr);
            return command;
        }

        /// <summary>
        /// Decodes only the opcode byte at index, without operands and without moving
        /// CurrentCodeAddr.
        /// </summary>
        public Avm2Command GetCommandAtIndex(uint index)
        {
            var command = Translator.ToCommand(CurrentCode[index]);
            if (command == null)
            {
                throw new Exception("Unknown opcode detected.");
            }

            return command;
        }
    }
}
