using System.Collections.Generic;

namespace DeepCopy
{
    /// <summary>
    /// IEqualityComparer that uses reference equality (ReferenceEquals) instead of value equality (Equals).
    /// </summary>
    public class ReferenceEqualityComparer : EqualityComparer<object>
    {
        /// <summary>
        /// Two values match only when they are the same instance, even if their type overrides
        /// Equals.
        /// </summary>
        public override bool Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }
        public override int GetHashCode(object obj)
        {
            if (obj == null)
                return 0;
            return obj.GetHashCode();
        }
    }
}
