/*
 * Breakpoint description that keeps the debugger's own breakpoint settings next to the identifier
 * and locations from the base class, with three ways to compare instances. Full equality compares
 * every field, while hashing uses only the identifier; this stays consistent because equal objects
 * have equal identifiers. The two static comparers treat instances as equal when only their
 * identifiers, or only their requested locations, match.
 */
using System;
using System.Collections.Generic;
using DebuggerShared.Services;
using DebuggerShared.UI;
using JetBrains.Annotations;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public class DebuggerBreakpointInfo : BreakpointInfoBase, IEquatable<DebuggerBreakpointInfo>
    {
        /// <summary>
        /// The comparers hold no state, so one instance of each is created and shared.
        /// </summary>
        private static readonly IEqualityComparer<DebuggerBreakpointInfo> IdentifierComparerInstance = new IdentifierEqualityComparer();
        private static readonly IEqualityComparer<DebuggerBreakpointInfo> LocationComparerInstance = new LocationEqualityComparer();

        public DebuggerBreakpointInfo([NotNull] BreakpointIdentifier identifier)
            : base(identifier)
        {
        }

        /// <summary>
        /// Type, ConditionType and HitCountType hold enumeration values cast to int, so they
        /// compare as plain numbers.
        /// </summary>
        public int Type { get; set; }
        public int ConditionType { get; set; }
        public string Condition { get; set; }
        public string Language { get; set; }
        public int HitCountType { get; set; }
        public int HitCountTarget { get; set; }
        public bool BreakWhenHit { get; set; }
        public string Message { get; set; }
        public string FilterBy { get; set; }

        #region Overrides

        public bool Equals(DebuggerBreakpointInfo other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Fields are compared one by one with static Equals and string.Equals, so null matches
            // null; Enabled comes from the base class.
            return Equals(Identifier, other.Identifier) &&
                   Equals(Location, other.Location) &&
                   Equals(ActualLocation, other.ActualLocation) &&
                   Equals(AdditionalData, other.AdditionalData) &&
                   Type == other.Type &&
                   ConditionType == other.ConditionType &&
                   string.Equals(Condition, other.Condition) &&
                   string.Equals(Language, other.Language) &&
                   HitCountType == other.HitCountType &&
                   HitCountTarget == other.HitCountTarget &&
                   Enabled.Equals(other.Enabled) &&
                   BreakWhenHit.Equals(other.BreakWhenHit) &&
                   string.Equals(Message, other.Message) &&
                   string.Equals(FilterBy, other.FilterBy);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requiring the exact same runtime type means a derived instance never equals a base
            // instance, even when every field matches.
            if (obj.GetType() != GetType()) return false;
            return Equals((DebuggerBreakpointInfo)obj);
        }

        public override int GetHashCode()
        {
            // This throws if Identifier is null; equal instances always have equal identifiers, so
            // hashing on it alone keeps the Equals contract.
            return Identifier.GetHashCode();
        }
        #endregion

        public static IEqualityComparer<DebuggerBreakpointInfo> IdentifierComparer
        {
            get { return IdentifierComparerInstance; }
        }

        public static IEqualityComparer<DebuggerBreakpointInfo> LocationComparer
        {
            get { return LocationComparerInstance; }
        }

        private sealed class IdentifierEqualityComparer : IEqualityComparer<DebuggerBreakpointInfo>
        {
            public bool Equals(DebuggerBreakpointInfo x, DebuggerBreakpointInfo y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x == null) return false;
                if (y == null) return false;
                // The exact type check stops a derived breakpoint type from matching this one,
                // even with the same identifier.
                if (x.GetType() != y.GetType()) return false;
                return Equals(x.Identifier, y.Identifier);
            }

            public int GetHashCode(DebuggerBreakpointInfo obj)
            {
                // A null identifier hashes to 0 here, so this comparer accepts it where the
                // instance GetHashCode would throw.
                return (obj.Identifier != null) ? obj.Identifier.GetHashCode() : 0;
            }
        }

        private sealed class LocationEqualityComparer : IEqualityComparer<DebuggerBreakpointInfo>
        {
            public bool Equals(DebuggerBreakpointInfo x, DebuggerBreakpointInfo y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x == null) return false;
                if (y == null) return false;
                if (x.GetType() != y.GetType()) return false;
                // Only the requested Location is compared and ActualLocation is ignored, so two
                // breakpoints requested at the same place match even if they resolved to different
                // places.
                return Equals(x.Location, y.Location);
            }

            public int GetHashCode(DebuggerBreakpointInfo obj)
            {
                return (obj.Location != null) ? obj.Location.GetHashCode() : 0;
            }
        }
    }
}
