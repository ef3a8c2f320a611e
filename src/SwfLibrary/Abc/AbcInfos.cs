/*
 * The records of an ABC block other than method bodies: namespaces, multinames, method infos,
 * metadata, instances, classes (and scripts, which share the class layout) and traits. Each reads
 * itself in the order the AVM2 format gives and writes the same fields back in that order.
 */
using System.Collections.Generic;
using System.IO;
using SwfLibrary.Types;
using SwfLibrary.Utils;

namespace SwfLibrary.Abc
{
    /// <summary>
    /// Holds a kind byte and a U30 name index. Write emits them in the order Read takes them, so an
    /// unchanged namespace gives the same bytes.
    /// </summary>
    public class AbcNamespace
    {
        public byte Kind;
        public uint Name;

        public static AbcNamespace Read(BinaryReader input)
        {
            return new AbcNamespace {Kind = input.ReadByte(), Name = U30.Read(input).Value};
        }

        public void Write(BinaryWriter output)
        {
            output.Write(Kind);
            U30.Write(output, Name);
        }
    }

    /// <summary>
    /// A multiname: its kind byte and its U30 fields in file order (for a type name: the name, the
    /// parameter count, then the parameters).
    /// </summary>
    public class Multiname
    {
        /// <summary>
        /// Each kind byte decides how many U30 fields follow it in Read. The names ending in A are
        /// the attribute forms and read the same way as their plain partners.
        /// </summary>
        public const byte QName = 0x07, QNameA = 0x0D, RTQName = 0x0F, RTQNameA = 0x10;
        public const byte RTQNameL = 0x11, RTQNameLA = 0x12, MultinameKind = 0x09, MultinameA = 0x0E;
        public const byte MultinameL = 0x1B, MultinameLA = 0x1C, TypeName = 0x1D;

        public byte Kind;
        public uint[] Fields;

        public static Multiname Read(BinaryReader input)
        {
            var multiname = new Multiname {Kind = input.ReadByte()};
            // For the two-field kinds Fields[1] is the name for the QName forms and Fields[0] is
            // the name for the Multiname forms, which is why Abc46.GetMultinameName reads a
            // different slot for each. RTQName keeps only a name, MultinameL keeps one index, and
            // the RTQNameL forms keep none.
            switch (multiname.Kind)
            {
                case QName:
                case QNameA:
                case MultinameKind:
                case MultinameA:
                    multiname.Fields = U30.ReadArray(input, 2);
                    break;
                case RTQName:
                case RTQNameA:
                case MultinameL:
                case MultinameLA:
                    multiname.Fields = U30.ReadArray(input, 1);
                    break;
                case RTQNameL:
                case RTQNameLA:
                    multiname.Fields = new uint[0];
                    break;
                // The parameter count stays in Fields so that Write can emit Fields unchanged. For
                // example, a type with one parameter is stored as {name, 1, param}, three fields
                // in all.
                case TypeName:
                    var name = U30.Read(input).Value;
                    var count = U30.Read(input).Value;
                    var fields = new List<uint> {name, count};
                    fields.AddRange(U30.ReadArray(input, Capacity.Max(count)));
                    multiname.Fields = fields.ToArray();
                    break;
                // With an unknown kind the number of fields that follow is unknown, so the rest of
                // the pool cannot be read.
                default:
                    throw new InvalidDataException("Unknown multiname kind " + multiname.Kind);
            }
            return multiname;
        }

        public void Write(BinaryWriter output)
        {
            output.Write(Kind);
            // Fields is written exactly as stored. For a type name the count written is the stored
            // Fields[1], not the number of parameters in the array.
            U30.WriteArray(output, Fields);
        }
    }

    public class MethodInfo
    {
        /// <summary>
        /// These are the two flag bits that add data after the flags byte. Any other bits in Flags
        /// are only carried through.
        /// </summary>
        private const byte HasOptional = 0x08, HasParamNames = 0x80;

        public uint ReturnType;
        public uint[] ParamTypes;
        public uint Name;
        public byte Flags;
        /// <summary>
        /// Starts empty, so Options is never null when the optional flag is absent.
        /// </summary>
        public List<KeyValuePair<uint, byte>> Options = new List<KeyValuePair<uint, byte>>();
        public uint[] ParamNames;

        public static MethodInfo Read(BinaryReader input)
        {
            // In the file the parameter count comes before the return type, so it is read first.
            // It also gives the length of ParamNames.
            var paramCount = Capacity.Max(U30.Read(input));
            var method = new MethodInfo
            {
                ReturnType = U30.Read(input).Value,
                ParamTypes = U30.ReadArray(input, paramCount),
                Name = U30.Read(input).Value,
                Flags = input.ReadByte()
            };
            if ((method.Flags & HasOptional) != 0)
            {
                // Reads a count, then that many pairs of a U30 value index and a kind byte.
                method.Options = Abc46.ReadList(input,
                    r => new KeyValuePair<uint, byte>(U30.Read(r).Value, r.ReadByte()));
            }
            if ((method.Flags & HasParamNames) != 0)
            {
                // Has one entry for each parameter. It stays null when the flag is clear.
                method.ParamNames = U30.ReadArray(input, paramCount);
            }
            return method;
        }

        public void Write(BinaryWriter output)
        {
            // The count is taken from ParamTypes.Length. ParamNames is written without a count of
            // its own, so when HasParamNames is set it must have the same length as ParamTypes.
            U30.Write(output, (uint) ParamTypes.Length);
            U30.Write(output, ReturnType);
            U30.WriteArray(output, ParamTypes);
            U30.Write(output, Name);
            output.Write(Flags);
            if ((Flags & HasOptional) != 0)
            {
                Abc46.WriteList(output, Options, (w, option) =>
                {
                    U30.Write(w, option.Key);
                    w.Write(option.Value);
                });
            }
            if ((Flags & HasParamNames) != 0)
            {
                U30.WriteArray(output, ParamNames);
            }
        }
    }

    /// <summary>
    /// A metadata entry: its name, then its item count and twice that many string indices.
    /// </summary>
    public class MetadataInfo
    {
        public uint Name;
        public uint[] Items;

        public static MetadataInfo Read(BinaryReader input)
        {
            var name = U30.Read(input).Value;
            var count = Capacity.Max(U30.Read(input));
            // Each item is two string indices, so the array is twice as long as the count. For
            // example, a count of 3 reads 6 indices.
            return new MetadataInfo {Name = name, Items = U30.ReadArray(input, 2 * count)};
        }

        public void Write(BinaryWriter output)
        {
            U30.Write(output, Name);
            // Halving the array length gives back the count Read saw. Items must therefore keep an
            // even length.
            U30.Write(output, (uint) Items.Length / 2);
            U30.WriteArray(output, Items);
        }
    }

    public class InstanceInfo
    {
        /// <summary>
        /// When this flag bit is set, a protected-namespace index follows the flags byte.
        /// </summary>
        private const byte ProtectedNamespace = 0x08;

        public uint Name;
        public uint SuperName;
        public byte Flags;
        public uint ProtectedNs;
        public uint[] Interfaces;
        public uint IInit;
        public List<TraitInfo> Traits;

        public static InstanceInfo Read(BinaryReader input)
        {
            var instance = new InstanceInfo
            {
                Name = U30.Read(input).Value,
                SuperName = U30.Read(input).Value,
                Flags = input.ReadByte()
            };
            if ((instance.Flags & ProtectedNamespace) != 0)
            {
                // When the flag is clear, ProtectedNs stays 0 and Write skips it.
                instance.ProtectedNs = U30.Read(input).Value;
            }
            // Reads the interface count, then that many multiname indices.
            instance.Interfaces = U30.ReadArray(input, Capacity.Max(U30.Read(input)));
            instance.IInit = U30.Read(input).Value;
            instance.Traits = Abc46.ReadList(input, TraitInfo.Read);
            return instance;
        }

        public void Write(BinaryWriter output)
        {
            U30.Write(output, Name);
            U30.Write(output, SuperName);
            output.Write(Flags);
            if ((Flags & ProtectedNamespace) != 0)
            {
                U30.Write(output, ProtectedNs);
            }
            // The count is taken from the array length, so adding or removing an interface updates
            // it.
            U30.Write(output, (uint) Interfaces.Length);
            U30.WriteArray(output, Interfaces);
            U30.Write(output, IInit);
            Abc46.WriteList(output, Traits, (w, t) => t.Write(w));
        }
    }

    public class ClassInfo
    {
        /// <summary>
        /// For a class, Init is its static initialiser's method index; for a script, it is the
        /// script's initialiser. Class records carry no count of their own: Abc46 reads one for
        /// each instance and writes them with no count in front.
        /// </summary>
        public uint Init;
        public List<TraitInfo> Traits;

        public static ClassInfo Read(BinaryReader input)
        {
            return new ClassInfo {Init = U30.Read(input).Value, Traits = Abc46.ReadList(input, TraitInfo.Read)};
        }

        public void Write(BinaryWriter output)
        {
            U30.Write(output, Init);
            Abc46.WriteList(output, Traits, (w, t) => t.Write(w));
        }
    }

    /// <summary>
    /// A trait: name, kind byte (type in the low four bits, attributes in the high four), then
    /// its U30 fields (slot and const: slot id, type, value index, with a value kind byte when the
    /// index is not 0; class, function, method, getter, setter: an id and an index), then the
    /// metadata indices when the metadata attribute is set.
    /// </summary>
    public class TraitInfo
    {
        /// <summary>
        /// These are the trait type codes, taken from the low four bits of Kind. Type 4 is not
        /// listed, so it reads two fields and HoldsMethod is false for it.
        /// </summary>
        private const int Slot = 0, Method = 1, Getter = 2, Setter = 3, Function = 5, Const = 6;
        /// <summary>
        /// Tested against Kind after shifting right by four, so it is bit 0x40 of the kind byte
        /// itself.
        /// </summary>
        private const int MetadataAttribute = 0x04;

        public uint Name;
        public byte Kind;
        public uint[] Data;
        public byte ValueKind;
        public uint[] Metadata;

        private int Type
        {
            // For example, Kind 0x46 gives Type 6 (const), and its high nibble 4 sets the metadata
            // attribute.
            get { return Kind & 0x0F; }
        }

        private bool IsSlot
        {
            get { return Type == Slot || Type == Const; }
        }

        /// <summary>
        /// True for method, getter, setter and function traits, whose second field is a method index.
        /// </summary>
        public bool HoldsMethod
        {
            get { return Type == Method || Type == Getter || Type == Setter || Type == Function; }
        }

        public uint MethodIndex
        {
            // Is a method index only when HoldsMethod is true. For a class trait the same slot
            // holds a class index.
            get { return Data[1]; }
        }

        public static TraitInfo Read(BinaryReader input)
        {
            var trait = new TraitInfo {Name = U30.Read(input).Value, Kind = input.ReadByte()};
            trait.Data = U30.ReadArray(input, trait.IsSlot ? 3 : 2);
            // The value kind byte is present only when there is a value index. When it is absent,
            // ValueKind stays 0.
            if (trait.IsSlot && trait.Data[2] != 0)
            {
                trait.ValueKind = input.ReadByte();
            }
            if (((trait.Kind >> 4) & MetadataAttribute) != 0)
            {
                trait.Metadata = U30.ReadArray(input, Capacity.Max(U30.Read(input)));
            }
            return trait;
        }

        public void Write(BinaryWriter output)
        {
            U30.Write(output, Name);
            output.Write(Kind);
            U30.WriteArray(output, Data);
            // These are the same tests Read makes. Changing Kind or Data[2] therefore changes
            // which bytes follow, and Data must keep three entries for slot and const types and
            // two for all others.
            if (IsSlot && Data[2] != 0)
            {
                output.Write(ValueKind);
            }
            if (((Kind >> 4) & MetadataAttribute) != 0)
            {
                U30.Write(output, (uint) Metadata.Length);
                U30.WriteArray(output, Metadata);
            }
        }
    }
}
