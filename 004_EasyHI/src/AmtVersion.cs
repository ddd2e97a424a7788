/*
 * Holds a two-part major.minor version that is parsed from dotted strings, compared by major then
 * minor, and printed back as "major.minor". The string constructor and string assignments both use
 * the implicit conversion, which keeps only the first two numbers. Equality and the < and >
 * operators all come from CompareTo.
 */
using System;
using System.Text.RegularExpressions;

namespace EasyHI
{
    class AmtVersion : IComparable<AmtVersion>, IEquatable<AmtVersion>
    {
        public int MajorVersion;
        public int MinorVersion;

        public AmtVersion(int majorVersion, int minorVersion)
        {
            this.MajorVersion = majorVersion;
            this.MinorVersion = minorVersion;
        }

        public AmtVersion(string s)
        {
            // Uses the implicit string conversion below, then copies its two fields.
            AmtVersion v = s;
            MajorVersion = v.MajorVersion;
            MinorVersion = v.MinorVersion;
        }

        

        #region IComparable<AmtVersion> Members

        public int CompareTo(AmtVersion other)
        {
            // Only the sign matters: 8.1 against 7.9 gives 1 before the minor parts are checked.
            if (MajorVersion != other.MajorVersion) return MajorVersion - other.MajorVersion;
            return MinorVersion - other.MinorVersion;
        }

        #endregion

        #region IEquatable<AmtVersion> Members


        public bool Equals(AmtVersion other)
        {
            return CompareTo(other) == 0;
        }

        public override bool Equals(object obj)
        {
            AmtVersion v = obj as AmtVersion;
            if(object.ReferenceEquals(v, null)) return false;

            return Equals(v);
        }

        public override int GetHashCode()
        {
            // Equal versions have equal fields, so this hash agrees with Equals.
            return MajorVersion.GetHashCode() ^ MinorVersion.GetHashCode();
        }


        public static implicit operator AmtVersion(string s)
        {
            if(string.IsNullOrEmpty(s)) return null;

            try
            {
                // The four-part alternative is tried first, so "8.1.20.1234" gives j=8 and i=1,
                // while "11.0" matches the two-part form.
                var match = Regex.Match(s, @"(((?<j>\d+)\.)((?<i>\d+)\.)((?<k>\d+)\.)(\d+))|((?<j>\d+)\.(?<i>\d+))");
                int j = int.Parse(match.Groups["j"].Value);
                string iStr = match.Groups["i"].Value;
                int i = int.Parse(iStr);

                return new AmtVersion(j, i);
            }
            catch
            {
                // With no match the groups are empty, so int.Parse throws and ends up here.
                throw new Exception("Invalid string representation of AmtVersion: " + s);
            }
        }


        public static bool operator >(AmtVersion a, AmtVersion b)
        {
            return a.CompareTo(b) > 0;
        }

        public static bool operator <(AmtVersion a, AmtVersion b)
        {
            return a.CompareTo(b) < 0;
        }
        #endregion

        public override string ToString()
        {
            return MajorVersion.ToString() + "." + MinorVersion.ToString();
        }
    }
}
