/*
 * The -d listing, built in memory by Parse: for each bytecode tag, each class (or only the one
 * named by classDef) with the bodies of its instance initialiser, class initialiser and trait
 * methods, then, when no class is named, the script initialisers. A body shows its name, its
 * figures unless emitBodyInfo is off, and one line per instruction, prefixed with its byte offset
 * unless emitAddressInfo is off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SwfLibrary;
using SwfLibrary.Abc;
using SwfPostprocessor.UnityCompiler.Assembler;
using SwfPostprocessor.UnityCompiler.Disassembler;
using SwfPostprocessor.UnityCompiler.Util;

namespace SwfPostprocessor.Dissassembler
{
    /// <summary>
    /// Parse only appends to the listing and nothing clears it, so calling Parse twice lists both
    /// runs. EmitToConsole or EmitToStream then writes whatever has built up.
    /// </summary>
    public class DisassemblerAs3C
    {
        private readonly StringBuilder _listing = new StringBuilder();

        public void Parse(SwfFormat swf, string classDef, bool emitBodyInfo, bool emitAddressInfo)
        {
            foreach (var abc in swf.AbcBlocks)
            {
                // Maps each method index to its body within this tag. When two bodies name the
                // same method, the later one wins, and AppendBodies skips a method that has no
                // body.
                var bodies = new Dictionary<uint, MethodBodyInfo>();
                foreach (var body in abc.MethodBodies)
                {
                    bodies[body.Method] = body;
                }

                // Instances and Classes are read in parallel: Classes[i] supplies the class
                // initialiser and class traits for Instances[i].
                for (var i = 0; i < abc.Instances.Count; i++)
                {
                    var instance = abc.Instances[i];
                    var name = abc.GetMultinameName(instance.Name);
                    // An empty classDef lists every class. Otherwise only exact name matches are
                    // listed, and these may occur in more than one tag.
                    if (classDef != string.Empty && classDef != name)
                    {
                        continue;
                    }

                    _listing.AppendLine("class " + name);
                    // Bodies appear in this order: the instance initialiser, the class
                    // initialiser, then the instance traits and the class traits that hold a
                    // method.
                    var methods = new List<uint> {instance.IInit, abc.Classes[i].Init};
                    methods.AddRange(instance.Traits.Concat(abc.Classes[i].Traits)
                                         .Where(t => t.HoldsMethod).Select(t => t.MethodIndex));
                    AppendBodies(abc, bodies, methods, emitBodyInfo, emitAddressInfo);
                }

                // Naming a class leaves out every script initialiser.
                if (classDef != string.Empty)
                {
                    continue;
                }
                for (var i = 0; i < abc.Scripts.Count; i++)
                {
                    _listing.AppendLine("script " + i);
                    AppendBodies(abc, bodies, new[] {abc.Scripts[i].Init}, emitBodyInfo, emitAddressInfo);
                }
            }
        }

        public void EmitToConsole()
        {
            Console.Write(_listing.ToString());
        }

        public void EmitToStream(FileStream output)
        {
            // UTF-8 without a byte-order mark, written at the stream's current position; the
            // stream is neither flushed nor closed here.
            var bytes = new UTF8Encoding(false).GetBytes(_listing.ToString());
            output.Write(bytes, 0, bytes.Length);
        }

        private void AppendBodies(Abc46 abc, Dictionary<uint, MethodBodyInfo> bodies, IEnumerable<uint> methods,
                                  bool emitBodyInfo, bool emitAddressInfo)
        {
            foreach (var method in methods)
            {
                MethodBodyInfo body;
                if (!bodies.TryGetValue(method, out body))
                {
                    continue;
                }

                _listing.AppendLine("  " + MethodBodyUtil.GetMethodBodyName(new DisassembledMethodBody(body, abc)));
                if (emitBodyInfo)
                {
                    _listing.AppendFormat("  maxstack {0} locals {1} initscope {2} maxscope {3}", body.MaxStack,
                                          body.LocalCount, body.InitScopeDepth, body.MaxScopeDepth).AppendLine();
                }

                var decoder = new MethodBodyDisassembler {CurrentCode = body.Code, CurrentCodeAddr = 0};
                while (decoder.CurrentCodeAddr < body.Code.Length)
                {
                    // The offset is taken before MoveToNextCommand, because the loop's progress
                    // depends on that call moving CurrentCodeAddr on. The loop ends once the
                    // offset reaches the code length.
                    var address = decoder.CurrentCodeAddr;
                    var line = InstructionListPrinter.FormatItem(decoder.MoveToNextCommand(), abc);
                    // The offset is right-aligned in six places, so offset 45 gives "    45:"
                    // followed by the item's own text.
                    _listing.AppendLine(emitAddressInfo ? string.Format("{0,6}:{1}", address, line) : line);
                }
            }
        }
    }
}
