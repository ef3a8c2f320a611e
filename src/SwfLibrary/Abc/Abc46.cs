/*
 * An ABC bytecode block as the AVM2 format lays it out: minor and major version, the constant
 * pool (ints, uints, doubles, strings, namespaces, namespace sets, multinames), method infos,
 * metadata, instances with their classes, scripts and method bodies. Each constant pool kind is
 * stored with its implied entry 0 (null or 0) in front, so a pool index reads the list directly.
 * WriteExternal writes the block back in the same order; an unchanged block gives the same bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SwfLibrary.Types;
using SwfLibrary.Utils;

namespace SwfLibrary.Abc
{
    public class Abc46
    {
        public uint Length;
        public ushort MinorVersion;
        public ushort MajorVersion;

        public List<uint> Ints;
        public List<uint> Uints;
        public List<double> Doubles;
        public List<string> Strings;
        public List<AbcNamespace> Namespaces;
        public List<uint[]> NamespaceSets;
        public List<Multiname> Multinames;

        public List<MethodInfo> Methods;
        public List<MetadataInfo> Metadata;
        public List<InstanceInfo> Instances;
        public List<ClassInfo> Classes;
        /// <summary>
        /// A script_info has the same layout as a class_info: an initialiser and traits.
        /// </summary>
        public List<ClassInfo> Scripts;
        public List<MethodBodyInfo> MethodBodies;

        public void ReadExternal(BinaryReader source)
        {
            var input = new BinaryReader(new MemoryStream(source.ReadBytes(Capacity.Max(Length))));
            MinorVersion = input.ReadUInt16();
            MajorVersion = input.ReadUInt16();

            Ints = ReadPool(input, r => U30.Read(r).Value);
            Uints = ReadPool(input, r => U30.Read(r).Value);
            Doubles = ReadPool(input, r => r.ReadDouble());
            Strings = ReadPool(input, r => Encoding.UTF8.GetString(r.ReadBytes(Capacity.Max(U30.Read(r)))));
            Namespaces = ReadPool(input, AbcNamespace.Read);
            NamespaceSets = ReadPool(input, r => U30.ReadArray(r, Capacity.Max(U30.Read(r))));
            Multinames = ReadPool(input, Multiname.Read);

            Methods = ReadList(input, MethodInfo.Read);
            Metadata = ReadList(input, MetadataInfo.Read);
            Instances = ReadList(input, InstanceInfo.Read);
            Classes = Instances.Select(i => ClassInfo.Read(input)).ToList();
            Scripts = ReadList(input, ClassInfo.Read);
            MethodBodies = ReadList(input, MethodBodyInfo.Read);
        }

        public void WriteExternal(BinaryWriter output)
        {
            output.Write(MinorVersion);
            output.Write(MajorVersion);

            WritePool(output, Ints, U30.Write);
            WritePool(output, Uints, U30.Write);
            WritePool(output, Doubles, (w, d) => w.Write(d));
            WritePool(output, Strings, (w, s) =>
            {
                var bytes = Encoding.UTF8.GetBytes(s);
                U30.Write(w, (uint) bytes.Length);
                w.Write(bytes);
            });
            WritePool(output, Namespaces, (w, ns) => ns.Write(w));
            WritePool(output, NamespaceSets, (w, set) =>
            {
                U30.Write(w, (uint) set.Length);
                U30.WriteArray(w, set);
            });
            WritePool(output, Multinames, (w, mn) => mn.Write(w));

            WriteList(output, Methods, (w, m) => m.Write(w));
            WriteList(output, Metadata, (w, m) => m.Write(w));
            WriteList(output, Instances, (w, i) => i.Write(w));
            foreach (var cls in Classes)
            {
                cls.Write(output);
            }
            WriteList(output, Scripts, (w, s) => s.Write(w));
            WriteList(output, MethodBodies, (w, b) => b.Write(w));
        }

        /// <summary>
        /// The string at a pool index, or null for index 0 and indices past the pool.
        /// </summary>
        public string GetString(uint index)
        {
            return index < Strings.Count ? Strings[(int) index] : null;
        }

        /// <summary>
        /// The name a multiname carries; "*" for index 0, and for the runtime kinds that carry none.
        /// A type name is shown as Name.&lt;Param&gt;.
        /// </summary>
        public string GetMultinameName(uint index)
        {
            if (index == 0 || index >= Multinames.Count)
            {
                return "*";
            }

            var multiname = Multinames[(int) index];
            switch (multiname.Kind)
            {
                case Multiname.QName:
                case Multiname.QNameA:
                    return GetString(multiname.Fields[1]);
                case Multiname.RTQName:
                case Multiname.RTQNameA:
                case Multiname.MultinameKind:
                case Multiname.MultinameA:
                    return GetString(multiname.Fields[0]);
                case Multiname.TypeName:
                    return GetMultinameName(multiname.Fields[0]) + ".<" +
                           string.Join(",", multiname.Fields.Skip(2).Select(GetMultinameName)) + ">";
                default:
                    return "*";
            }
        }

        private static List<T> ReadPool<T>(BinaryReader input, Func<BinaryReader, T> readItem)
        {
            var count = Capacity.Max(U30.Read(input));
            var pool = new List<T>();
            for (var i = 0; i < count; i++)
            {
                pool.Add(i == 0 ? default(T) : readItem(input));
            }
            return pool;
        }

        private static void WritePool<T>(BinaryWriter output, List<T> pool, Action<BinaryWriter, T> writeItem)
        {
            U30.Write(output, (uint) pool.Count);
            foreach (var item in pool.Skip(1))
            {
                writeItem(output, item);
            }
        }

        internal static List<T> ReadList<T>(BinaryReader input, Func<BinaryReader, T> readItem)
        {
            var count = Capacity.Max(U30.Read(input));
            var list = new List<T>();
            for (var i = 0; i < count; i++)
            {
                list.Add(readItem(input));
            }
            return list;
        }

        internal static void WriteList<T>(BinaryWriter output, List<T> list, Action<BinaryWriter, T> writeItem)
        {
            U30.Write(output, (uint) list.Count);
            foreach (var item in list)
            {
                writeItem(output, item);
            }
        }
    }
}
