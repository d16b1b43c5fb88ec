/*
 * Value type for a room identifier: a non-blank string of at most 1000 characters, compared
 * ordinally and case-sensitively.
 */
using System;

namespace briviNor.Pechkin.Sdk
{
    public sealed class RoomId : IEquatable<RoomId>
    {
        private const int VALUE_MAX_LENGTH = 1000;

        private readonly string _value;

        public RoomId(string value)
        {
            _value = string.IsNullOrWhiteSpace(value) ?
                throw new ArgumentException("Value is required", nameof(value)) :
                value.Length <= VALUE_MAX_LENGTH ?
                    value :
                    throw new ArgumentException($"Value is too long. Limit is {VALUE_MAX_LENGTH} characters.", nameof(value));
        }

        public bool Equals(RoomId other)
        {
            // other == null uses the overloaded operator, which compares references through object
            // casts, so it does not recurse.
            return other == null ? false : _value.Equals(other._value);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RoomId);
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            return _value;
        }

        /// <summary>
        /// Null maps to null, but a blank or overlong string throws ArgumentException from the
        /// constructor.
        /// </summary>
        public static explicit operator RoomId(string value)
        {
            return value == null ? null : new RoomId(value);
        }

        public static explicit operator string(RoomId roomId)
        {
            return roomId == null ? null : roomId.ToString();
        }

        public static bool operator == (RoomId lhs, RoomId rhs)
        {
            return (object)lhs == null ? (object)rhs == null : lhs.Equals(rhs);
        }

        public static bool operator != (RoomId lhs, RoomId rhs)
        {
            // Parsed as (lhs == rhs) == false, so it negates the operator above.
            return lhs == rhs == false;
        }
    }
}
