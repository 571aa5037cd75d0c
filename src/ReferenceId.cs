/*
 * Pairs a user id with an object id as a value type, with equality on both fields. It converts to
 * and from ksMultiType as a two-element uint array, and packs whole arrays as alternating user and
 * object entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using KS.Reactor;

namespace VALSANO.SceneFusion
{
    /// <summary>
    /// Stores a reference to a shared object.
    /// </summary>
    [Serializable]
    internal struct ReferenceId
    {
        public const uint FAST_SPAWN_ID_START = 0x80000000;

        /// <summary>
        /// Also the fallback result for a null or malformed ksMultiType; its backing field is set
        /// by a static initializer.
        /// </summary>
        public static ReferenceId None { get { return m_none; } }

        public uint UserId;
        public uint ObjectId;

        public ReferenceId(uint userId, uint objectId)
        {
            UserId = userId;
            ObjectId = objectId;
        }

        public static implicit operator ksMultiType(ReferenceId value)
        {
            return new uint[] { value.UserId, value.ObjectId };
        }

        /// <summary>
        /// A null value, a value that yields no uint array, or an array of any length other than 2
        /// gives None rather than throwing.
        /// </summary>
        public static implicit operator ReferenceId(ksMultiType value)
        {
            if (value == null) return None;
            uint[] values = value;
            if (values == null || values.Length != 2) return None;
            return new ReferenceId(values[0], values[1]);
        }

        public static ksMultiType ArrayToMultiType(IList<ReferenceId> values)
        {
            // Otherwise each id fills two slots, so three ids become six uints.
            if (values == null) return new ksMultiType((uint[])null);
            uint[] uints = new uint[values.Count * 2];
            for (int i = 0; i < values.Count; i++)
            {
                uints[i * 2] = values[i].UserId;
                uints[i * 2 + 1] = values[i].ObjectId;
            }
            return uints;
        }

        public static ReferenceId[] ArrayFromMultiType(ksMultiType value)
        {
            if (value == null) return null;
            uint[] uints = value;
            if (uints == null) return null;
            // An odd trailing uint is dropped by the integer division, so seven uints give three
            // ids.
            ReferenceId[] values = new ReferenceId[uints.Length / 2];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = new ReferenceId(uints[i * 2], uints[i * 2 + 1]);
            }
            return values;
        }

        public override string ToString()
        {
            return "(" + UserId + ", " + ObjectId + ")";
        }

        public static bool operator ==(ReferenceId lhs, ReferenceId rhs)
        {
            return lhs.UserId == rhs.UserId && lhs.ObjectId == rhs.ObjectId;
        }

        public static bool operator !=(ReferenceId lhs, ReferenceId rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            // False for null and for boxed values of other types.
            if ((obj is ReferenceId) == false) return false;

            return this == (ReferenceId)obj;
        }

        public bool Equals(ReferenceId other)
        {
            return this == other;
        }

        public override int GetHashCode()
        {
            // uint.GetHashCode returns the value itself, so (1, 2) hashes to 997 + 2 = 999; large
            // ids make the product wrap in an unchecked context.
            return UserId.GetHashCode() * 997 + ObjectId.GetHashCode();
        }

        private static ReferenceId m_none = new ReferenceId(0, 0);
    }
}
