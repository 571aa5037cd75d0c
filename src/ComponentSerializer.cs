/*
 * Converts component lists and property trees to and from two binary formats. One uses
 * BinaryWriter and BinaryReader with a flag byte per entry and reference ids written only when
 * they break a sequence. The other uses ksBitOStream and ksBitIStream with one-bit flags and
 * encoded integers. Each write method mirrors its read method field for field, so changing the
 * order or flags on one side breaks the other. The public read methods catch exceptions and log
 * them, returning an empty list, null, or a partly filled array.
 */
using KS.Reactor;
using System;
using System.Collections.Generic;
using System.IO;

namespace VALSANO.SceneFusion 
{
    // Serializes and deserializes components and properties
    internal class ComponentSerializer
    {
        // Variables hardcoded for serialization format
        //
        private class Flags
        {
            /// <summary>
            /// Single-bit masks within one flag byte. Components use DESTROYED, PREFAB,
            /// REFERENCE_ID and HAS_DATA, while properties use ARRAY and DEFAULT.
            /// </summary>
            public const byte DESTROYED = 0x01;
            public const byte PREFAB = 0x02;
            public const byte REFERENCE_ID = 0x04;
            public const byte ARRAY = 0x08;
            public const byte DEFAULT = 0x10;
            public const byte HAS_DATA = 0x20;
        }

        // High level serialization/deserialization for MultiPeer (TCP/blob) contexts
        //
        public void Serialize(BinaryWriter writer, List<ComponentInfo> components, ReferenceId transformReferenceId)
        {
            // The count is written as 16 bits, matched by ReadUInt16, and an empty list writes
            // nothing more.
            writer.Write((ushort)components.Count);
            if(components.Count == 0)
            {
                return;
            }
            // Each id is compared with the previous non-destroyed component's id, starting from
            // the transform's id. Destroyed entries carry no id, so they do not advance the chain.
            // Deserialize keeps the same rule.
            ReferenceId lastReferenceId = transformReferenceId;
            foreach(ComponentInfo info in components)
            {
                SerializeComponent(writer, info, lastReferenceId);
                if(!info.IsDestroyed)
                {
                    lastReferenceId = info.ReferenceId;
                }
            }
        }
        
        public List<ComponentInfo> Deserialize(BinaryReader reader, ReferenceId transformReferenceId)
        {
            try
            {
                List<ComponentInfo> components = new List<ComponentInfo>();
                ushort count = reader.ReadUInt16();
                ReferenceId lastReferenceId = transformReferenceId;
                for(int i = 0; i < count; i++) 
                {
                    ComponentInfo comp = DeserializeComponent(reader, lastReferenceId);
                    components.Add(comp);
                    if(!comp.IsDestroyed)
                    {
                        lastReferenceId = comp.ReferenceId;
                    }
                }
                return components;
            }
            catch (Exception ex)
            {
                ksLog.Error(this, "Deserialization Error", ex);
                return new List<ComponentInfo>();
            }
        }
        
        private void SerializeComponent(BinaryWriter writer, ComponentInfo component, ReferenceId lastReferenceId)
        {            
            byte flags = 0;
            if(component.IsDestroyed)
            {
                flags |= Flags.DESTROYED;
                writer.Write(flags);
                return;
            }
            if(component.IsInPrefab)
            {
                flags |= Flags.PREFAB;
            }
            if(component.HasData)
            {
                flags |= Flags.HAS_DATA;
            }
            // A new sequence starts unless the user matches and the object id is exactly one above
            // the previous. For a previous id (7, 40), the id (7, 41) is implied and not written.
            // The id (7, 43), or any other user, sets the flag and writes both parts, which are
            // read back as 32-bit unsigned values.
            bool newSequence = lastReferenceId.UserId != component.ReferenceId.UserId ||
                               lastReferenceId.ObjectId != (component.ReferenceId.ObjectId - 1);
            if(newSequence)
            {
                flags |= Flags.REFERENCE_ID;
            }
            writer.Write(flags);
            // Prefab components are written without a name, and so are placeholders without data.
            if(!component.IsInPrefab && component.HasData)
            {
                writer.Write(component.Name);
            }
            if(newSequence)
            {
                writer.Write(component.ReferenceId.UserId);
                writer.Write(component.ReferenceId.ObjectId);
            }

            // Properties are written only when HasData is set, as an Int32 count followed by each
            // property.
            if(component.HasData)
            {
                writer.Write(component.Properties.Count);
                foreach(ComponentProperty property in component.Properties)
                {
                    SerializeProperty(writer, property);
                }
            }
        }
        
        private ComponentInfo DeserializeComponent(BinaryReader reader, ReferenceId lastReferenceId)
        {
            ComponentInfo component = new ComponentInfo();
            byte flags = reader.ReadByte();
            // A destroyed entry is a single flag byte. The returned instance has null name and
            // properties with HasData true, so IsDestroyed holds and the caller leaves the id
            // chain alone.
            if((flags & Flags.DESTROYED) != 0)
            {
                return component;
            }
            bool isPrefab = (flags & Flags.PREFAB) != 0;
            bool newReferenceIdSequence = (flags & Flags.REFERENCE_ID) != 0;
            component.HasData = (flags & Flags.HAS_DATA) != 0;
            if(!isPrefab && component.HasData)
            {
                component.Name = reader.ReadString();
            }
            ReferenceId referenceId = lastReferenceId;
            if(newReferenceIdSequence)
            {
                referenceId.UserId = reader.ReadUInt32();
                referenceId.ObjectId = reader.ReadUInt32();
            }
            else
            {
                // With no explicit id, the component takes the previous user and the previous
                // object id plus one, the inverse of the test in SerializeComponent.
                referenceId.ObjectId++;
            }
            component.ReferenceId = referenceId;
            if(component.HasData)
            {
                int count = reader.ReadInt32();
                // A negative count throws. Deserialize catches the exception and returns an empty
                // list.
                if(count < 0)
                {
                    throw new InvalidDataException("Invalid property count " + count);
                }
                component.Properties = new List<ComponentProperty>();
                for(int i = 0; i < count; i++)
                {
                    component.Properties.Add(DeserializeProperty(reader));
                }
            }
            return component;
        }
       
        private void SerializeProperty(BinaryWriter writer, ComponentProperty property)
        {     
            byte flags = 0;
            // A property is a flag byte followed by its payload. A DEFAULT flag has no payload. An
            // ARRAY flag is followed by ArraySize, the element count and each element in turn. A
            // zero flag is followed by the value.
            if(property.IsDefaultValue)
            {
                flags |= Flags.DEFAULT;
                writer.Write(flags);
            }
            else
            {
                if(property.IsArray)
                {
                    flags |= Flags.ARRAY;
                    writer.Write(flags);
                    writer.Write(property.ArraySize);
                    writer.Write(property.Array.Count);
                    foreach(var p in property.Array)
                    {
                        SerializeProperty(writer, p);
                    }
                }
                else
                {
                    writer.Write(flags);
                    EncoderUtils.WriteMultiType(writer, property.Value);
                }
            }
        }
        
        private ComponentProperty DeserializeProperty(BinaryReader reader)
        {
            ComponentProperty property = new ComponentProperty();
            byte flags = reader.ReadByte();
            // DEFAULT is tested before ARRAY, so a byte with both bits set reads as a default
            // property.
            if((flags & Flags.DEFAULT) != 0)
            {
                return property;
            }
            else if((flags & Flags.ARRAY) != 0)
            {
                property.Array = new List<ComponentProperty>();
                property.ArraySize = reader.ReadInt32();
                int count = reader.ReadInt32();
                for(int i = 0; i < count; i++)
                {
                    property.Array.Add(DeserializeProperty(reader));
                }
            }
            else
            {
                property.Value = EncoderUtils.ReadMultiType(reader);
            }
            return property;
        }

        // Low level serialization/deserialization for Udp or other contexts where
        // high level is too slow or produces excessive garbage
        //
        public byte[] SerializeArray(ComponentProperty property, bool isPrefabComponent, int index)
        {
            // Writes the elements from index onward, preceded by how many follow. An array of 5
            // with index 3 writes 2, then elements 3 and 4. A non-array property or an index past
            // the end writes a count of 0.
            var data = new List<byte>();
            ksBitOStream output = new ksBitOStream(data);
            int count = property.IsArray ? property.Array.Count : 0;
            output.WriteEncodedValue((uint)Math.Max(0, count - index));
            for(;index < count; index++)
            {
                SerializeProperty(output, property.Array[index], isPrefabComponent);
            }
            return data.ToArray();
        }
        
        public void DeserializeArray(byte[] data, bool isPrefabComponent, ComponentProperty property)
        {
            // A property that is not an array leaves the data unread and returns without an error.
            if(!property.IsArray)
            {
                return; // Valid deserialization, but array is wrong type
            }
            
            try
            {
                ksBitIStream input = new ksBitIStream(data);
                // Elements are appended after any already in the array. If reading fails partway,
                // the elements read so far remain.
                uint count = input.ReadEncodedUInt();
                for(int i = 0; i < count; i++)
                {
                    property.Array.Add(DeserializeProperty(input, isPrefabComponent));
                }
            }
            catch (Exception ex)
            {
                ksLog.Error(this, "Deserialization Error", ex);
            }
        }
        
        public byte[] SerializeComponent(ComponentInfo component)
        {
            var data = new List<byte>();
            ksBitOStream output = new ksBitOStream(data);
            // Prefab components begin with one bit: 1 means destroyed and nothing else follows.
            // Other components begin with their encoded name and have no destroyed marker. Whether
            // the component is on a prefab is not stored, so the reader must pass the same
            // isPrefabComponent value.
            if(component.IsInPrefab)
            {
                if(component.IsDestroyed)
                {
                    output.WriteBits(1, 1);
                    return data.ToArray();
                }
                output.WriteBits(0, 1);
            }
            else
            {
                output.WriteEncodedValue(component.Name);
            }
            // Both parts of the reference id are always written in this format, with no sequence
            // shortcut.
            output.WriteEncodedValue(component.ReferenceId.UserId);
            output.WriteEncodedValue(component.ReferenceId.ObjectId);
            output.WriteEncodedValue((uint)component.Properties.Count);
            foreach(ComponentProperty property in component.Properties)
            {
                SerializeProperty(output, property, component.IsInPrefab);
            }
            return data.ToArray();
        }
        
        public ComponentInfo DeserializeComponent(byte[] data, bool isPrefabComponent)
        {
            try
            {
                ksBitIStream input = new ksBitIStream(data);
                ComponentInfo component = new ComponentInfo();
                if(isPrefabComponent)
                {
                    if(input.ReadBits(1) == 1)
                    {
                        return component; // Destroyed prefab component
                    }
                }
                else
                {
                    component.Name = input.ReadEncodedString();
                }
                ReferenceId referenceId = new ReferenceId();
                referenceId.UserId = input.ReadEncodedUInt();
                referenceId.ObjectId = input.ReadEncodedUInt();
                component.ReferenceId = referenceId;
                // Casting the unsigned count to int turns values above int.MaxValue negative, and
                // the check below rejects them. Each property reads at least one bit, so a count
                // over eight per data byte cannot be valid. That limit bounds the list capacity
                // before any property is read: for a 10-byte payload, any count above 80 throws.
                int count = (int)input.ReadEncodedUInt();
                // Every property takes at least one bit of the data
                if(count < 0 || count > (long)data.Length * 8)
                {
                    throw new InvalidDataException("Invalid property count " + count);
                }
                component.Properties = new List<ComponentProperty>(count);
                for(int i = 0; i < count; i++)
                {
                    component.Properties.Add(DeserializeProperty(input, isPrefabComponent));
                }
                return component;
            }
            catch (Exception ex)
            {
                ksLog.Error(this, "Deserialization Error", ex);
                return null;
            }       
        }
        
        private void SerializeProperty(ksBitOStream output, ComponentProperty property, bool isPrefabComponent)
        {            
            // Only for prefab components does each property start with a presence bit, where 0
            // means default and 1 means more follows. For other components the array bit comes
            // first.
            if(isPrefabComponent)
            {
                if(property.IsDefaultValue)
                {
                    output.WriteBits(0, 1);
                    return;
                }
                else
                {
                    output.WriteBits(1, 1);
                }
            }

            if(property.IsArray)
            {
                output.WriteBits(1, 1); // Flagged as array
                output.WriteEncodedValue((uint)property.ArraySize);
                output.WriteEncodedValue((uint)property.Array.Count);
                foreach(var p in property.Array)
                {
                    SerializeProperty(output, p, isPrefabComponent);
                }
            }
            else
            {
                output.WriteBits(0, 1); // Not flagged as array
                output.WriteMultiType(property.Value);
            }
        }
        
        private ComponentProperty DeserializeProperty(ksBitIStream input, bool isPrefabComponent)
        {
            ComponentProperty property = new ComponentProperty();
            // The presence bit is read only for prefab components, in step with the write side.
            // When isPrefabComponent is false, no bit is consumed here.
            if(isPrefabComponent && input.ReadBits(1) == 0)
            {
                return property; // Default value
            }
            // A 1 bit is followed by ArraySize, the element count and the elements. A 0 bit is
            // followed by one value.
            if(input.ReadBits(1) == 1) // Flagged as array
            {
                property.Array = new List<ComponentProperty>();
                property.ArraySize = (int)input.ReadEncodedUInt();
                int count = (int)input.ReadEncodedUInt();
                for(int i = 0; i < count; i++)
                {
                    property.Array.Add(DeserializeProperty(input, isPrefabComponent));
                }
            }
            else
            {
                property.Value = input.ReadMultiType();
            }
            return property;
        }
    }
}
