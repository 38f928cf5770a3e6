// Replacement of the msgpack writer and reader that src/MsgPack/BoxingPacker.cs packs with, written
// from its calls. The encoding is the MessagePack package's, in the old spec (raw, no str8/bin), and
// the reader gives the newer string and binary types as raw.
using System;
using System.Buffers;
using System.IO;
using MessagePack;

namespace MsgPack
{
    public enum TypePrefixes : byte
    {
        PositiveFixNum = 0x00,
        FixMap = 0x80,
        FixArray = 0x90,
        FixRaw = 0xa0,
        Nil = 0xc0,
        False = 0xc2,
        True = 0xc3,
        Float = 0xca,
        Double = 0xcb,
        UInt8 = 0xcc,
        UInt16 = 0xcd,
        UInt32 = 0xce,
        UInt64 = 0xcf,
        Int8 = 0xd0,
        Int16 = 0xd1,
        Int32 = 0xd2,
        Int64 = 0xd3,
        Raw16 = 0xda,
        Raw32 = 0xdb,
        Array16 = 0xdc,
        Array32 = 0xdd,
        Map16 = 0xde,
        Map32 = 0xdf,
        NegativeFixNum = 0xe0,
    }

    public class MsgPackWriter
    {
        delegate void WriteAction(ref MessagePackWriter writer);

        readonly Stream stream;

        public MsgPackWriter(Stream stream) { this.stream = stream; }

        void Emit(WriteAction write)
        {
            var buffer = new ArrayBufferWriter<byte>();
            var writer = new MessagePackWriter(buffer) { OldSpec = true };
            write(ref writer);
            writer.Flush();
            stream.Write(buffer.WrittenSpan);
        }

        public void WriteNil() { Emit((ref MessagePackWriter w) => w.WriteNil()); }
        public void Write(bool value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(byte value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(sbyte value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(short value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(ushort value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(int value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(uint value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(long value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(ulong value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(float value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(double value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(string value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void Write(byte[] value) { Emit((ref MessagePackWriter w) => w.Write(value)); }
        public void WriteMapHeader(int count) { Emit((ref MessagePackWriter w) => w.WriteMapHeader(count)); }
        public void WriteArrayHeader(int count) { Emit((ref MessagePackWriter w) => w.WriteArrayHeader(count)); }
    }

    public class MsgPackReader
    {
        readonly ReadOnlyMemory<byte> data;
        int position;
        byte[] raw = new byte[0];
        int rawPosition;

        public MsgPackReader(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            data = copy.ToArray();
        }

        public TypePrefixes Type { get; private set; }
        public int ValueSigned { get; private set; }
        public long ValueSigned64 { get; private set; }
        public uint ValueUnsigned { get; private set; }
        public ulong ValueUnsigned64 { get; private set; }
        public float ValueFloat { get; private set; }
        public double ValueDouble { get; private set; }
        public uint Length { get; private set; }

        /// <summary>Reads the next value's type and value; a raw's bytes follow through ReadValueRaw.</summary>
        public bool Read()
        {
            if (position >= data.Length) return false;
            var reader = new MessagePackReader(data.Slice(position));
            byte code = reader.NextCode;
            if (code <= 0x7f) { Type = TypePrefixes.PositiveFixNum; ValueSigned = reader.ReadInt32(); }
            else if (code >= 0xe0) { Type = TypePrefixes.NegativeFixNum; ValueSigned = reader.ReadInt32(); }
            else if (code >= 0x80 && code <= 0x8f) { Type = TypePrefixes.FixMap; Length = (uint)reader.ReadMapHeader(); }
            else if (code >= 0x90 && code <= 0x9f) { Type = TypePrefixes.FixArray; Length = (uint)reader.ReadArrayHeader(); }
            else if (code >= 0xa0 && code <= 0xbf) { Type = TypePrefixes.FixRaw; ReadRaw(ref reader); }
            else
            {
                switch (code)
                {
                    case 0xc0: Type = TypePrefixes.Nil; reader.ReadNil(); break;
                    case 0xc2: Type = TypePrefixes.False; reader.ReadBoolean(); break;
                    case 0xc3: Type = TypePrefixes.True; reader.ReadBoolean(); break;
                    case 0xca: Type = TypePrefixes.Float; ValueFloat = reader.ReadSingle(); break;
                    case 0xcb: Type = TypePrefixes.Double; ValueDouble = reader.ReadDouble(); break;
                    case 0xcc: case 0xcd: case 0xce: Type = (TypePrefixes)code; ValueUnsigned = reader.ReadUInt32(); break;
                    case 0xcf: Type = TypePrefixes.UInt64; ValueUnsigned64 = reader.ReadUInt64(); break;
                    case 0xd0: case 0xd1: case 0xd2: Type = (TypePrefixes)code; ValueSigned = reader.ReadInt32(); break;
                    case 0xd3: Type = TypePrefixes.Int64; ValueSigned64 = reader.ReadInt64(); break;
                    case 0xd9: case 0xda: case 0xc4: case 0xc5: Type = TypePrefixes.Raw16; ReadRaw(ref reader); break;
                    case 0xdb: case 0xc6: Type = TypePrefixes.Raw32; ReadRaw(ref reader); break;
                    case 0xdc: case 0xdd: Type = (TypePrefixes)code; Length = (uint)reader.ReadArrayHeader(); break;
                    case 0xde: case 0xdf: Type = (TypePrefixes)code; Length = (uint)reader.ReadMapHeader(); break;
                    default: Type = (TypePrefixes)code; reader.Skip(); break;
                }
            }
            position += (int)reader.Consumed;
            return true;
        }

        void ReadRaw(ref MessagePackReader reader)
        {
            var bytes = reader.NextMessagePackType == MessagePackType.Binary ? reader.ReadBytes() : reader.ReadStringSequence();
            raw = bytes.HasValue ? bytes.Value.ToArray() : new byte[0];
            rawPosition = 0;
            Length = (uint)raw.Length;
        }

        public int ReadValueRaw(byte[] buffer, int offset, int count)
        {
            int n = Math.Min(count, raw.Length - rawPosition);
            Array.Copy(raw, rawPosition, buffer, offset, n);
            rawPosition += n;
            return n;
        }
    }
}
