/*
 * Checks GenericParameterArithmetic<T> for the built-in numeric types, IndexedDouble, IndexedLong
 * and Complex. It also checks that TraceStatistics and TraceHistogram survive a round trip through
 * an ArgMap. Theory data can only carry Type values, so each generic test body is a private static
 * method that Invoke closes over those types and runs through reflection. Mk turns an integer into
 * a value of the type under test, and every expected value is built with it.
 */
using System;
using System.Numerics;
using System.Reflection;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.InternalCommon.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;
using Xunit;

namespace Tests.InternalCommonTypeSystem
{
    public class ArithmeticTests
    {
        /// <summary>
        /// Finds the named private static generic method, closes it over the types and calls it.
        /// The inner exception is rethrown, so a failed assert surfaces as itself rather than as
        /// TargetInvocationException.
        /// </summary>
        static void Invoke(string method, Type[] types, params object[] args)
        {
            try
            {
                typeof(ArithmeticTests).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(types).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// The indexed types get n in both constructor arguments, and Complex gets n + ni. Other
        /// types go through Convert.ChangeType, so 6 becomes 6.0 for double or 6m for decimal.
        /// </summary>
        static T Mk<T>(int n)
        {
            if (typeof(T) == typeof(IndexedDouble)) return (T)(object)new IndexedDouble(n, n);
            if (typeof(T) == typeof(IndexedLong)) return (T)(object)new IndexedLong(n, n);
            if (typeof(T) == typeof(Complex)) return (T)(object)new Complex(n, n);
            return (T)Convert.ChangeType(n, typeof(T));
        }

        static void StatisticsRoundTrip<X, Y>()
        {
            // X runs from 1 to 3, Y has a minimum of 2 and a maximum of 4, the average is 3 and
            // the length is 3.
            var s = new TraceStatistics<X, Y> { TraceId = "t", Min = new TracePoint<X, Y>(Mk<X>(1), Mk<Y>(2)), Max = new TracePoint<X, Y>(Mk<X>(3), Mk<Y>(4)), XStart = Mk<X>(1), XLast = Mk<X>(3), Average = Mk<Y>(3), Length = 3 };
            ArgMap map = s.ToArgArray();
            // The type name stored under XType is changed from the Keysight prefix to Agilent. The
            // constructor must still read the map with that name.
            map["XType"] = ((string)map["XType"]).Replace("Keysight", "Agilent");
            var r = new TraceStatistics<X, Y>(map);
            // The expected length is 3L because Tuple equality compares boxed values, so the type
            // must match Length's long.
            Assert.Equal(Tuple.Create("t", s.XStart, s.XLast, s.Average, 3L, s.Min.YValue, s.Max.XValue), Tuple.Create(r.TraceId, r.XStart, r.XLast, r.Average, r.Length, r.Min.YValue, r.Max.XValue));
            // A default statistics object reads back with NullValue in XStart and Average.
            var d = new TraceStatistics<X, Y>(new TraceStatistics<X, Y>().ToArgArray());
            Assert.Equal(Tuple.Create(GenericParameterArithmetic<X>.NullValue, GenericParameterArithmetic<Y>.NullValue), Tuple.Create(d.XStart, d.Average));

            // Two bins starting at 1 and 3, holding 4 and 2 items, between a minimum of 1 and a
            // maximum of 5.
            var h = new TraceHistogram<Y> { TraceId = "h", Min = Mk<Y>(1), Max = Mk<Y>(5), BinRanges = new[] { Mk<Y>(1), Mk<Y>(3) }, BinSize = new[] { 4, 2 } };
            var rh = new TraceHistogram<Y>(h.ToArgArray());
            Assert.Equal(Tuple.Create("h", h.Min, h.Max), Tuple.Create(rh.TraceId, rh.Min, rh.Max));
            Assert.Equal(h.BinRanges, rh.BinRanges);
            Assert.Equal(h.BinSize, rh.BinSize);
            // A default histogram reads back with NullValue as its Max.
            Assert.Equal(GenericParameterArithmetic<Y>.NullValue, new TraceHistogram<Y>(new TraceHistogram<Y>().ToArgArray()).Max);
        }

        [Theory]
        [InlineData(typeof(double), typeof(float))]
        [InlineData(typeof(long), typeof(Complex))]
        [InlineData(typeof(Complex), typeof(IndexedDouble))]
        [InlineData(typeof(IndexedDouble), typeof(double))]
        public void StatisticsAndHistogramRoundTrip(Type x, Type y)
        {
            Invoke(nameof(StatisticsRoundTrip), new[] { x, y });
        }

        static void Exercise<T>()
        {
            // With 6 and 3: Add gives 9, or 7 with an int; Subtract gives 3; Multiply gives 18, or
            // 12 by an int or long; Divide gives 2, or 3 by an int or long. SubtractToLong gives 3
            // and ConvertToLong gives 6.
            T six = Mk<T>(6), three = Mk<T>(3);
            Assert.Equal(Mk<T>(9), GenericParameterArithmetic<T>.Add(six, three));
            Assert.Equal(Mk<T>(7), GenericParameterArithmetic<T>.Add(six, 1));
            Assert.Equal(Mk<T>(3), GenericParameterArithmetic<T>.Subtract(six, three));
            Assert.Equal(Mk<T>(18), GenericParameterArithmetic<T>.Multiply(six, three));
            Assert.Equal(Mk<T>(12), GenericParameterArithmetic<T>.Multiply(six, 2));
            Assert.Equal(Mk<T>(12), GenericParameterArithmetic<T>.Multiply(six, 2L));
            Assert.Equal(Mk<T>(2), GenericParameterArithmetic<T>.Divide(six, three));
            Assert.Equal(Mk<T>(3), GenericParameterArithmetic<T>.Divide(six, 2));
            Assert.Equal(Mk<T>(3), GenericParameterArithmetic<T>.Divide(six, 2L));
            Assert.Equal(3L, GenericParameterArithmetic<T>.SubtractToLong(six, three));
            Assert.Equal(6L, GenericParameterArithmetic<T>.ConvertToLong(six));
            // The expected order is: 3<6 true, 6<=6 true, 6<6 false, 6>3 true, 6>=6 true, 6==3
            // false.
            Assert.Equal(new[] { true, true, false, true, true, false },
                new[] { GenericParameterArithmetic<T>.LessThan(three, six), GenericParameterArithmetic<T>.LessThanEqualTo(six, six), GenericParameterArithmetic<T>.LessThan(six, six),
                        GenericParameterArithmetic<T>.GreaterThan(six, three), GenericParameterArithmetic<T>.GreaterThanEqualTo(six, six), GenericParameterArithmetic<T>.EqualTo(six, three) });
            // MinValue must lie below -1000 and MaxValue above 1000 for every type tested here.
            Assert.True(GenericParameterArithmetic<T>.LessThan(GenericParameterArithmetic<T>.MinValue, Mk<T>(-1000)));
            Assert.True(GenericParameterArithmetic<T>.GreaterThan(GenericParameterArithmetic<T>.MaxValue, Mk<T>(1000)));
            Assert.True(GenericParameterArithmetic<T>.IsEqualToNull(GenericParameterArithmetic<T>.NullValue));
            Assert.Equal(new[] { true, false }, new[] { GenericParameterArithmetic<T>.IsEqualToZERO(Mk<T>(0)), GenericParameterArithmetic<T>.IsEqualToZERO(six) });
            Assert.True(GenericParameterArithmetic<T>.Sizeof(typeof(T)) > 0);
            Encodings(six);
        }

        /// <summary>
        /// Stores one value under "P" and an array under "A" in an ArgMap. The value's type full
        /// name must appear under "PType", and both must read back equal.
        /// </summary>
        static void Encodings<T>(T value)
        {
            ArgMap map = new ArgMap();
            GenericParameterArithmetic<T>.SetGenericParameterValue(map, "P", value);
            GenericParameterArithmetic<T>.SetGenericArrayValue(map, "A", new[] { value, Mk<T>(1) });
            Assert.Equal(typeof(T).FullName, map["PType"]);
            Assert.Equal(value, GenericParameterArithmetic<T>.GetGenericParameterValue(map, "P"));
            Assert.Equal(new[] { value, Mk<T>(1) }, GenericParameterArithmetic<T>.GetGenericArrayValue(map, "A"));
        }

        [Theory]
        [InlineData(typeof(double))]
        [InlineData(typeof(float))]
        [InlineData(typeof(decimal))]
        [InlineData(typeof(int))]
        [InlineData(typeof(short))]
        [InlineData(typeof(long))]
        [InlineData(typeof(IndexedDouble))]
        [InlineData(typeof(IndexedLong))]
        public void ArithmeticPerType(Type t)
        {
            Invoke(nameof(Exercise), new[] { t });
        }

        [Fact]
        public void ComplexArithmeticAndEncodings()
        {
            // With c = 6 + 2i: adding 1 gives 7 + 2i, so the scalar goes to the real part only.
            // Multiplying by 2 gives 12 + 4i, and dividing by 2 gives 3 + 1i.
            Complex c = new Complex(6, 2);
            Assert.Equal(new Complex(7, 2), GenericParameterArithmetic<Complex>.Add(c, 1));
            Assert.Equal(new Complex(12, 4), GenericParameterArithmetic<Complex>.Multiply(c, 2));
            Assert.Equal(new Complex(12, 4), GenericParameterArithmetic<Complex>.Multiply(c, 2L));
            Assert.Equal(new Complex(3, 1), GenericParameterArithmetic<Complex>.Divide(c, 2));
            Assert.Equal(new Complex(3, 1), GenericParameterArithmetic<Complex>.Divide(c, 2L));
            Assert.True(GenericParameterArithmetic<Complex>.EqualTo(c, new Complex(6, 2)));
            // For Complex, NullValue and MinValue are both zero, and MaxValue has double.MaxValue
            // in both parts.
            Assert.Equal(Complex.Zero, GenericParameterArithmetic<Complex>.NullValue);
            Assert.Equal(Complex.Zero, GenericParameterArithmetic<Complex>.MinValue);
            Assert.Equal(new Complex(double.MaxValue, double.MaxValue), GenericParameterArithmetic<Complex>.MaxValue);
            Encodings(c);
            // Complex-by-Complex Add and Divide, ordering comparisons and ConvertToLong all throw
            // BenchVueException.
            Assert.Throws<BenchVueException>(() => GenericParameterArithmetic<Complex>.Add(c, c));
            Assert.Throws<BenchVueException>(() => GenericParameterArithmetic<Complex>.Divide(c, c));
            Assert.Throws<BenchVueException>(() => GenericParameterArithmetic<Complex>.LessThan(c, c));
            Assert.Throws<BenchVueException>(() => GenericParameterArithmetic<Complex>.ConvertToLong(c));
        }

        [Fact]
        public void UnsupportedTypeThrows()
        {
            // byte and string are unsupported, so their limits and operations throw
            // BenchVueException. Sizeof of string still returns 0 rather than throwing.
            Assert.Throws<BenchVueException>(() => GenericParameterArithmetic<byte>.NullValue);
            Assert.Throws<BenchVueException>(() => GenericParameterArithmetic<byte>.MinValue);
            Assert.Throws<BenchVueException>(() => GenericParameterArithmetic<string>.MaxValue);
            Assert.Throws<BenchVueException>(() => GenericParameterArithmetic<byte>.Add((byte)1, (byte)2));
            Assert.Throws<BenchVueException>(() => GenericParameterArithmetic<byte>.EqualTo((byte)1, (byte)2));
            Assert.Equal(0, GenericParameterArithmetic<string>.Sizeof(typeof(string)));
        }
    }
}
