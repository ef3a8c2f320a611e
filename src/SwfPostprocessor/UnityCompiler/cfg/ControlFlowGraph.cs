/*
 * Builds a control-flow graph over one disassembled method body, where each basic block is a run
 * of instruction-list items keyed by its start index. Construction first maps label ids to list
 * positions. It then walks outward from index 0, scanning each block forward until a Label,
 * return, throw, unconditional jump, lookup switch or exception 'To' marker settles where it ends
 * and which blocks follow it. Successor blocks are created on demand and pushed on a stack until
 * none are left. AnalyzeStackDepth reads the finished lengths and successor links, so it only
 * makes sense after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SwfLibrary.Abc;
using SwfPostprocessor.UnityCompiler.Assembler;
using SwfPostprocessor.UnityCompiler.Disassembler;
using SwfPostprocessor.UnityCompiler.InstructionList;
using SwfPostprocessor.UnityCompiler.Util;

namespace SwfPostprocessor.UnityCompiler.cfg
{
    public class ControlFlowGraph
    {
        public BasicBlock EntryBlock { get; private set; }

        /// <summary>
        /// Blocks sorted by start index, so the print and coverage methods walk them in list order.
        /// </summary>
        private readonly SortedDictionary<int, BasicBlock> _indexedBasicBlocks;

        // to create CFG we need labels ...
        private Dictionary<string, int> _labelIndices;

        // the instruction list
        private readonly List<InstructionListItem> _list;

        // the abc file for debugging purposes
        private readonly Abc46 _abc;

        // Block list for reverse iteration
        private List<BasicBlock> _processedBlockList;

        private readonly DisassembledMethodBody _dmb;

        /// <summary>
        /// The graph is built right away, so the instruction list must be complete, and branch
        /// commands must already carry a label id string in Parameters[0], as JumpDisassembler
        /// leaves them.
        /// </summary>
        public ControlFlowGraph(DisassembledMethodBody dmb)
        {
            _dmb = dmb;
            _abc = dmb.Abc;
            _list = dmb.InstructionListItems;
            _indexedBasicBlocks = new SortedDictionary<int, BasicBlock>();
            _processedBlockList = new List<BasicBlock>();

            CreateBasicBlocks();
        }

        /// <summary>
        /// Returns the single block for a start index, creating and registering an empty one on
        /// first request; this is how two branches to the same label share one block and its Preds.
        /// </summary>
        private BasicBlock GetBlockAt(int index)
        {
            BasicBlock block;
            _indexedBasicBlocks.TryGetValue(index, out block);

            if (block == null)
            {
                block = new BasicBlock(index);
                _indexedBasicBlocks[index] = block;
            }

            return block;
        }

        public void CheckCoverage()
        {
            var highestIndex = 0;
            if (_indexedBasicBlocks == null)
            {
                return;
            }

            foreach (var cur in _indexedBasicBlocks.Select(indexedBasicBlock => indexedBasicBlock.Value))
            {
                if (cur.StartIndex > highestIndex)
                {
                    Console.WriteLine("Coverage : ");
                    Console.WriteLine(MethodBodyUtil.GetMethodBodyName(_dmb));
                    Console.WriteLine("missing {0} starting at index {1}", cur.StartIndex - highestIndex, highestIndex);
                    InstructionListPrinter.PrintFromTo(_dmb.InstructionListItems, _dmb.Abc,
                                                       highestIndex - 1, cur.StartIndex);
                    Console.WriteLine();
                }

                // Length is the offset of a block's last item from StartIndex, so this is the
                // first index after the block; e.g. start 10 with Length 4 covers 10..14 and gives
                // 15, and a next block at 18 is reported as a gap.
                highestIndex = cur.StartIndex + cur.Length + 1;
            }
        }

        /// <summary>
        /// MaxStack shows whatever was last stored; after AnalyzeStackDepth it includes successor
        /// depths.
        /// </summary>
        public void PrintBasicBlocks()
        {
            var counter = 0;

            Console.WriteLine("Begin cfg");

            foreach (var kvp in _indexedBasicBlocks)
            {
                var block = kvp.Value;
                PrintBasicBlock(block, counter);
                counter++;
            }

            Console.WriteLine("End cfg");
        }

        private void PrintBasicBlock(BasicBlock bb, int i)
        {
            Console.WriteLine("###Basic Block : {0}:{1} : stack : {2}", i, bb.StartIndex, bb.MaxStack);
            InstructionListPrinter.PrintFromTo(_list, _abc, bb.StartIndex, bb.StartIndex + bb.Length);
            Console.WriteLine("###End Basic Block : {0}:{1}", i, bb.StartIndex);
        }

        /// <summary>
        /// The label map must exist before any block is processed, because every jump target is
        /// resolved through it by id.
        /// </summary>
        private void CreateBasicBlocks()
        {
            _labelIndices = CollectLabelIndices();
            _processedBlockList.Clear();
            _queue = new Stack<BasicBlock>();

            EntryBlock = GetBlockAt(0);
            _queue.Push(EntryBlock);

            ProcessBlocks();
        }

        /// <summary>
        /// Blocks waiting to be processed; being a stack, the most recently found successor is
        /// handled first. A block queued twice before it was reached is processed once.
        /// </summary>
        private Stack<BasicBlock> _queue;

        private void ProcessBlocks()
        {
            while (_queue.Count > 0)
            {
                var block = _queue.Pop();
                if (!_processedBlockList.Contains(block))
                {
                    ProcessBlock(block, 0);
                }
            }
        }

        /// <summary>
        /// Fixes where one block ends and links it to its successors. The local stack holds scan
        /// positions inside this same block: a conditional branch does not end the block, so
        /// scanning resumes just after it until a Label, return, throw, unconditional jump or
        /// lookup switch is reached.
        /// </summary>
        private void ProcessBlock(BasicBlock block, int depth)
        {
            // Recorded before scanning so that a branch back to this block's own start does not
            // queue it again.
            _processedBlockList.Add(block);

            var scanStarts = new Stack<int>();
            scanStarts.Push(block.StartIndex);

            while (scanStarts.Count > 0)
            {
                var scanStart = scanStarts.Pop();
                // The label search starts one past the block's start so a block that begins with
                // its own Label is not cut off at it; a resumed scan includes its own position.
                var nextLabelIndex = FindNextLabelOpIndex(scanStart == block.StartIndex ? scanStart + 1 : scanStart);
                // The branch search includes the scan position itself and gives -1 when nothing in
                // the rest of the list ends a block.
                var nextBranchIndex = FindNextBranchInstructionFor(scanStart);

                // A Label before the next branch starts a new block: this one falls through into
                // it and ends on the item before the Label; e.g. start 3, Label at 8, branch at 12
                // gives Length (8 - 1) - 3 = 4 and a successor at 8.
                if (nextLabelIndex != -1 &&
                    nextLabelIndex < nextBranchIndex)
                {
                    block.Length = (nextLabelIndex - 1) - block.StartIndex;

                    var nextBlock = GetBlockAt(nextLabelIndex);
                    nextBlock.Preds.Add(block);
                    block.Succs.Add(nextBlock);

                    if (!_processedBlockList.Contains(nextBlock))
                    {
                        _queue.Push(nextBlock);
                    }

                    return;
                }

                // Nothing ahead ends the block, so the rest of the list is printed and the block
                // gets no successors.
                if (nextBranchIndex == -1)
                {
                    Console.WriteLine("CFG might have an error; no label or branch / return found");
                    InstructionListPrinter.PrintFromTo(_list, _abc, scanStart, _list.Count - 1);

                    return;
                }

                // check if branch at index is a return call, if so our basic block has ended
                if (BranchAtIndexIsReturnOrThrow(nextBranchIndex))
                {
                    // Return and throw end the block with no successors; the ending command is its
                    // last item.
                    block.Length = nextBranchIndex - block.StartIndex;
                    return;
                }

                // check if branch at index is an unconditional jump, if so our basic block has ended
                if (BranchAtIndexIsUnconditionalJump(nextBranchIndex))
                {
                    // An unconditional jump has only its target as successor; no fall-through edge
                    // is added.
                    block.Length = nextBranchIndex - block.StartIndex;

                    // get destination
                    var command = _list[nextBranchIndex] as Avm2Command;
                    if (command != null)
                    {
                        var labelId = (string)command.Parameters[0];
                        // An id with no Label item in the list makes this dictionary lookup throw.
                        var destinationIndex = _labelIndices[labelId];
                        var destinationBlock = GetBlockAt(destinationIndex);
                        destinationBlock.Preds.Add(block);
                        block.Succs.Add(destinationBlock);
                        
                        if(!_processedBlockList.Contains(destinationBlock))
                        {
                            _queue.Push(destinationBlock);
                        }
                    }

                    return;
                }

                // otherwise it's an conditional branch, which shouldn't end the basic block.
                if (!BranchAtIndexIsLookupSwitch(nextBranchIndex))
                {
                    // A conditional branch or exception marker does not end the block: the scan
                    // resumes at the next item and a later pass of this loop decides the end.
                    scanStarts.Push(nextBranchIndex + 1);
                }
                else
                {
                    // LookupSwitch seems to be branch instruction we might not want to continue in
                    block.Length = nextBranchIndex - block.StartIndex;
                }
                
                // handle condition leading to a conditional goto
                var destinationIndices = GetBranchDestinationIndices(nextBranchIndex);

                // Null stops this block's scan before any destination edge is added.
                if (destinationIndices == null)
                {
                    Console.WriteLine("CFG : no destinations for conditional branch");
                    return;
                }

                // Each destination becomes a successor; if two switch cases share a label, that
                // block gets an edge for each occurrence.
                foreach (var destinationBlock in destinationIndices.Select(cur => GetBlockAt(cur)))
                {
                    destinationBlock.Preds.Add(block);
                    block.Succs.Add(destinationBlock);

                    if (!_processedBlockList.Contains(destinationBlock))
                    {
                        _queue.Push(destinationBlock);
                    }
                }
            }
        }

        private bool BranchAtIndexIsLookupSwitch(int index)
        {
            var lookupSwitchCommand = _list[index] as LookupSwitchMarkerItem;
            return lookupSwitchCommand != null;
        }

        private int FindNextLabelOpIndex(int currentIndex)
        {
            var count = _list.Count;
            for (var i = currentIndex; i < count; i++)
            {
                if (_list[i] is Label)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Maps each label id to the list index of its Label item; for a repeated id the first
        /// index is kept and a warning printed.
        /// </summary>
        private Dictionary<string, int> CollectLabelIndices()
        {
            var labelIndices = new Dictionary<string, int>();

            for (var counter = 0; counter < _list.Count; counter++)
            {
                var cur = _list[counter];
                if (!(cur is Label))
                {
                    continue;
                }

                var label = cur as Label;

                if (labelIndices.ContainsKey(label.Identifier))
                {
                    Console.WriteLine("Warning : CFG : Duplicate Label Found");
                }
                else
                {
                    labelIndices.Add(label.Identifier, counter);
                }
            }

            return labelIndices;
        }

        /// <summary>
        /// Gives the list indices a branch item can reach: the label index for a jump command, the
        /// case and default label indices for a lookup switch, or the positions of matching
        /// 'Target' markers for an exception marker. Null for return commands and any other item
        /// type.
        /// </summary>
        private IEnumerable<int> GetBranchDestinationIndices(int index)
        {
            if (_list[index] is Avm2Command)
            {
                var command = _list[index] as Avm2Command;
                if (command != null)
                {
                    var destinations = new List<int>();

                    if (command.IsReturn())
                    {
                        return null;
                    }

                    // A label id with no Label item yields an empty list, so no edge is made for
                    // it.
                    var id = (string)command.Parameters[0];

                    if (id != null && _labelIndices.ContainsKey(id))
                    {
                        destinations.Add(_labelIndices[id]);
                    }

                    return destinations;
                }
            }
            else if (_list[index] is LookupSwitchMarkerItem)
            {
                var lookupSwitchCommand = _list[index] as LookupSwitchMarkerItem;

                if (lookupSwitchCommand != null)
                {
                    var destinations = new List<int>();
                    
                    // Case labels without a Label item are skipped, while the default label is
                    // looked up directly and throws if missing.
                    foreach (var label in lookupSwitchCommand.Labels)
                    {
                        if (_labelIndices.ContainsKey(label))
                        {
                            destinations.Add(_labelIndices[label]);
                        }
                    }

                    destinations.Add(_labelIndices[lookupSwitchCommand.DefaultLabelId]);
                    return destinations;
                }
            }
            else if (_list[index] is AsExceptionMarkerItem)
            {
                var exc = _list[index] as AsExceptionMarkerItem;
                if (exc != null)
                {
                    var destinations = new List<int>();
                    
                    foreach (var marker in exc.Markers)
                    {
                        // this is catching unnecessary exception markers
                        if (marker.Type != AsExceptionInfoMarkerType.To) 
                        {
                            continue;
                        }

                        // Hit is set on each 'To' marker handled here and, in FindTargetMarker, on
                        // its matching Target.
                        marker.Hit = true;

                        var foundIndex = FindTargetMarker(marker);
                        if (foundIndex == -1) 
                        {
                            continue;        
                        }

                        destinations.Add(foundIndex);
                    }

                    return destinations;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the whole list from index 0 for the first marker item holding a Target marker
        /// with the same Id, and returns that item's index, or -1.
        /// </summary>
        private int FindTargetMarker(AsExceptionMarker toMarker)
        {
            for (var i = 0; i < _list.Count; i++)
            {
                if (!(_list[i] is AsExceptionMarkerItem))
                {
                    continue;
                }

                var marker = _list[i] as AsExceptionMarkerItem;
                if(marker == null)
                {
                    continue;
                }

                foreach (var cur in marker.Markers)
                {
                    if (cur.Type == AsExceptionInfoMarkerType.Target &&
                        cur.Id == toMarker.Id)
                    {
                        cur.Hit = true;
                        return i;
                    }
                }
            }
            Console.WriteLine("Could not find target");
            return -1;
        }

        private bool BranchAtIndexIsReturnOrThrow(int index)
        {
            var command = _list[index] as Avm2Command;
            return command != null && (command.IsReturn() || command.OpCodeAsEnum == Translation.Op.Throw);
        }

        private bool BranchAtIndexIsUnconditionalJump(int index)
        {
            var command = _list[index] as Avm2Command;
            return command != null && command.OpCodeAsEnum == Translation.Op.Jump;
        }


        // this method gets the index of the next command that ends a basic block. This can either be a return command or 
        // some branch instruction
        private int FindNextBranchInstructionFor(int currentIndex)
        {
            var count = _list.Count;
            for (var index = currentIndex; index < count; index++)
            {
                if (_list[index] is AsExceptionMarkerItem)
                {
                    var marker = _list[index] as AsExceptionMarkerItem;
                    if (marker != null)
                    {
                        // Only marker items carrying a 'To' marker count as block-ending points;
                        // other marker items are passed over.
                        if (marker.Markers.Any(m => m.Type == AsExceptionInfoMarkerType.To))
                        {
                            return index;
                        }
                    }
                }

                // get all command IsBranch() instructions as pre condition to stop the parsing
                if (_list[index] is Avm2Command)
                {
                    var avm2Command = _list[index] as Avm2Command;
                    if (avm2Command != null)
                    {
                        if (avm2Command.IsBranchInstruction())
                        {
                            return index;
                        }

                        if (avm2Command.OpCodeAsEnum == Translation.Op.Throw)
                        {
                            return index;
                        }
                    }

                }

                if (_list[index] is LookupSwitchMarkerItem)
                {
                    return index;
                }
            }

            return -1;
        }


        // ok it's a analysis ... no transformation.
        public int AnalyzeStackDepth()
        {
            // First pass sets each block's own peak: the largest running sum of GetStackDelta over
            // its commands, starting from 0 and skipping non-command items; e.g. deltas +1, +1, -1
            // give sums 1, 2, 1 and MaxStack 2. Because it overwrites MaxStack, repeated calls
            // start afresh. Length is the offset of the last item, so the loop includes it.
            foreach (var kvp in _indexedBasicBlocks)
            {
                var block = kvp.Value;

                var currentValue = 0;
                var maxValue = 0;

                for (var i = block.StartIndex; i <= block.StartIndex + block.Length; i++)
                {
                    var cur = _list[i] as Avm2Command;
                    if (cur == null)
                    {
                        continue;
                    }

                    currentValue += cur.GetStackDelta();
                    maxValue = Math.Max(currentValue, maxValue);
                }

                block.MaxStack = maxValue;
            }

            // The processed list is reused as the visited set for the traversal, so it must be
            // emptied first.
            _processedBlockList.Clear();
            return TraverseBlockStackDepth(EntryBlock);
        }

        /// <summary>
        /// Depth-first: a block's MaxStack becomes its own peak plus the largest result among its
        /// successors, and the entry block's final value is returned; e.g. entry 2 with two leaf
        /// successors of 1 and 3 gives 5. A block met again, including one still being visited
        /// through a loop, contributes its MaxStack as it stands at that moment.
        /// </summary>
        private int TraverseBlockStackDepth(BasicBlock block)
        {
            if (!_processedBlockList.Contains(block))
            {
                _processedBlockList.Add(block);

                var maxValue = block.Succs.Aggregate(0, (current, succ) => Math.Max(TraverseBlockStackDepth(succ), current));
                block.MaxStack += maxValue;
            }

            return block.MaxStack;
        }

        public int AnalyzeScopeDepth()
        {
            return 0;
        }
    }
}
