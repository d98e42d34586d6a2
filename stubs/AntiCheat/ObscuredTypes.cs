// Stand-in for Anti-Cheat Toolkit's obscured types: each keeps its plain value (no encryption here) and
// converts to and from the plain type, so arithmetic and comparisons work on the plain value.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>
    {
        /// <summary>
        /// The field holds the plain int itself, so serializing the struct (it is marked
        /// Serializable) stores the readable number; the library's ObscuredInt keeps an encrypted
        /// value together with its key instead.
        /// </summary>
        int hiddenValue;

        ObscuredInt(int value) { hiddenValue = value; }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.hiddenValue; }
        public static ObscuredInt operator ++(ObscuredInt input) { return new ObscuredInt(input.hiddenValue + 1); }
        public static ObscuredInt operator --(ObscuredInt input) { return new ObscuredInt(input.hiddenValue - 1); }

        public bool Equals(ObscuredInt other) { return hiddenValue == other.hiddenValue; }
        public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public int CompareTo(ObscuredInt other) { return hiddenValue.CompareTo(other.hiddenValue); }
        public override string ToString() { return hiddenValue.ToString(); }
        public string ToString(string format) { return hiddenValue.ToString(format); }
    }

    [Serializable]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>, IComparable<ObscuredFloat>
    {
        float hiddenValue;

        ObscuredFloat(float value) { hiddenValue = value; }

        public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
        public static implicit operator float(ObscuredFloat value) { return value.hiddenValue; }
        public static ObscuredFloat operator ++(ObscuredFloat input) { return new ObscuredFloat(input.hiddenValue + 1f); }
        public static ObscuredFloat operator --(ObscuredFloat input) { return new ObscuredFloat(input.hiddenValue - 1f); }

        public bool Equals(ObscuredFloat other) { return hiddenValue.Equals(other.hiddenValue); }
        public override bool Equals(object obj) { return obj is ObscuredFloat && Equals((ObscuredFloat)obj); }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public int CompareTo(ObscuredFloat other) { return hiddenValue.CompareTo(other.hiddenValue); }
        public override string ToString() { return hiddenValue.ToString(); }
        public string ToString(string format) { return hiddenValue.ToString(format); }
    }

    [Serializable]
    public struct ObscuredDouble : IEquatable<ObscuredDouble>, IComparable<ObscuredDouble>
    {
        double hiddenValue;

        ObscuredDouble(double value) { hiddenValue = value; }

        public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
        public static implicit operator double(ObscuredDouble value) { return value.hiddenValue; }
        public static ObscuredDouble operator ++(ObscuredDouble input) { return new ObscuredDouble(input.hiddenValue + 1d); }
        public static ObscuredDouble operator --(ObscuredDouble input) { return new ObscuredDouble(input.hiddenValue - 1d); }

        public bool Equals(ObscuredDouble other) { return hiddenValue.Equals(other.hiddenValue); }
        public override bool Equals(object obj) { return obj is ObscuredDouble && Equals((ObscuredDouble)obj); }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public int CompareTo(ObscuredDouble other) { return hiddenValue.CompareTo(other.hiddenValue); }
        public override string ToString() { return hiddenValue.ToString(); }
        public string ToString(string format) { return hiddenValue.ToString(format); }
    }
}
