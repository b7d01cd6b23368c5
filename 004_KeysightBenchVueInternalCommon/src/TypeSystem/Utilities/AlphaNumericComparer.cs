/*
 * Orders strings such as file or channel names so that embedded numbers sort by value. For
 * example, "a9" comes before "a10", whereas a plain character comparison would put "a10" first.
 * Each string is split into alternating runs of digits and non-digits, and the two strings are
 * compared one run pair at a time. The first unequal pair decides the result.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Keysight.BenchVue.InternalCommon.TypeSystem.Utilities
{
    /// <summary>
    /// Compares strings piece by piece, ordering runs of digits by their numeric value.
    /// </summary>
    public class AlphaNumericComparer : IComparer<string>
    {
        public int Compare(string lhs, string rhs)
        {
            // A null sorts before any string.
            if (lhs == null) return rhs == null ? 0 : -1;
            if (rhs == null) return 1;
            int lhsLength = lhs.Length;
            int rhsLength = rhs.Length;

            int index = 0;
            int index2 = 0;
            // The two indices advance independently, because paired runs can differ in length; for
            // example, "12" pairs with "7".
            while (index < lhsLength && index2 < rhsLength)
            {
                char c = lhs[index];
                char c2 = rhs[index2];

                char[] chars = new char[lhsLength];
                int charsPosition = 0;
                char[] chars2 = new char[rhsLength];
                int charsPosition2 = 0;

                // Collects one run from the left string. The run's kind, digit or non-digit, is
                // fixed by its first character, and the run ends where that kind changes.
                do
                {
                    chars[charsPosition++] = c;
                    index++;
                    if (index >= lhsLength)
                        break;
                    c = lhs[index];
                } while (char.IsDigit(c) == char.IsDigit(chars[0]));
                do
                {
                    chars2[charsPosition2++] = c2;
                    index2++;
                    if (index2 >= rhsLength)
                        break;
                    c2 = rhs[index2];
                } while (char.IsDigit(c2) == char.IsDigit(chars2[0]));

                string str1 = new string(chars);
                string str2 = new string(chars2);
                int result;
                // Two digit runs compare by value, so "007" equals "7", at any length; char.IsDigit
                // also accepts non-ASCII digits, which Parse rejects.
                if (char.IsDigit(chars[0]) && char.IsDigit(chars2[0]))
                {
                    BigInteger num1 = BigInteger.Parse(str1);
                    BigInteger num2 = BigInteger.Parse(str2);
                    result = num1.CompareTo(num2);
                }
                else
                {
                    // Non-digit runs use string.CompareTo, which compares with the current
                    // culture.
                    result = str1.CompareTo(str2);
                }
                if (result != 0)
                    return result;
            }
            // Reached when one string runs out of characters, or both do, with every paired run
            // equal; the longer string then sorts later. For example, "x007" against "x7" returns
            // 4 - 2 = 2.
            return lhsLength - rhsLength;
        }
    }
}
