/*
 * One method body of an ABC block: the method it belongs to, stack and scope figures, the
 * bytecode, its exception entries and its traits.
 */
using System.Collections.Generic;
using System.IO;
using SwfLibrary.Types;
using SwfLibrary.Utils;

namespace SwfLibrary.Abc
{
    /// <summary>
    /// Holds the five U30 fields of one exception entry, in the order Read takes them.
    /// </summary>
    public class ExceptionInfo
    {
        public uint From;
        public uint To;
        public uint Target;
        public uint ExcType;
        public uint VarName;
    }

    public class MethodBodyInfo
    {
        /// <summary>
        /// An index into the block's method infos.
        /// </summary>
        public uint Method;
        public uint MaxStack;
        public uint LocalCount;
        public uint InitScopeDepth;
        public uint MaxScopeDepth;
        public byte[] Code;
        public List<ExceptionInfo> Exceptions;
        public List<TraitInfo> Traits;

        public static MethodBodyInfo Read(BinaryReader input)
        {
            var body = new MethodBodyInfo
            {
                Method = U30.Read(input).Value,
                MaxStack = U30.Read(input).Value,
                LocalCount = U30.Read(input).Value,
                InitScopeDepth = U30.Read(input).Value,
                MaxScopeDepth = U30.Read(input).Value
            };
            // A U30 byte length, then the bytecode copied as raw bytes. Nothing inside the code is
            // decoded here.
            body.Code = input.ReadBytes(Capacity.Max(U30.Read(input)));
            body.Exceptions = Abc46.ReadList(input, r =>
            {
                var fields = U30.ReadArray(r, 5);
                return new ExceptionInfo
                {
                    From = fields[0], To = fields[1], Target = fields[2], ExcType = fields[3], VarName = fields[4]
                };
            });
            body.Traits = Abc46.ReadList(input, TraitInfo.Read);
            return body;
        }

        public void Write(BinaryWriter output)
        {
            // The five header fields, written in the same order Read takes them.
            U30.WriteArray(output, new[] {Method, MaxStack, LocalCount, InitScopeDepth, MaxScopeDepth});
            // The length is taken from Code. Replacing the code changes the count written, but
            // exception offsets are left as stored.
            U30.Write(output, (uint) Code.Length);
            output.Write(Code);
            Abc46.WriteList(output, Exceptions, (w, e) =>
                U30.WriteArray(w, new[] {e.From, e.To, e.Target, e.ExcType, e.VarName}));
            Abc46.WriteList(output, Traits, (w, t) => t.Write(w));
        }
    }
}
