/*
 * Converts values of a fixed set of numeric types to and from ArgMap payloads, and does
 * arithmetic, comparison, limit and conversion work on them, choosing each behavior with a runtime
 * typeof check. The set is double, float, decimal, int, short, long, Complex, IndexedDouble and
 * IndexedLong; the arithmetic, limit and comparison members throw a "not supported" exception for
 * any other type. Setters write a companion key, the parameter name plus "Type", holding
 * typeof(X).FullName, and the getters read that key to pick a decoder. Complex and the indexed
 * types travel as nested argument structures, decimal arrays as lists, and everything else as the
 * raw object. Values are boxed to object and unboxed at each step, so the runtime type must match
 * the target exactly, and no member keeps any state.
 */
using Keysight.BenchVue.Common.TypeSystem;

using System;
using System.Linq;
using System.Numerics;

using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    /// <summary>
    /// Only static members. X drives the payload getters and setters and the three limit
    /// properties. The arithmetic, comparison and conversion methods declare their own type
    /// parameter T, which need not equal X, so a caller can reach them through any closed form of
    /// the class.
    /// </summary>
    public class GenericParameterArithmetic<X>
    {

        /// <summary>
        /// Reads one value written by SetGenericParameterValue. Only Complex needs decoding here.
        /// Every other type, including decimal and the indexed types, is cast straight from the
        /// stored object, so what was stored must already be an X.
        /// </summary>
        public static X GetGenericParameterValue(ArgMap payload, string parameter)
        {
            X retVal;

            // With no type key present, the value is taken as a plain X without decoding.
            if (payload.ContainsKey(parameter+"Type"))
            {

                // CompareTo returns 0 only on a match. It is culture-based and case-sensitive,
                // unlike the case-insensitive string.Compare used by the array getter.
                if (typeof(System.Numerics.Complex).FullName.CompareTo((string)payload[parameter+"Type"]) == 0)
                {
                    // Precondition: under a Complex type key the stored value must be an ArgMap,
                    // because the cast here throws otherwise. What the setter stores through
                    // ToArgArray has to read back as an ArgMap.
                    System.Numerics.Complex cv = ((ArgMap)payload[parameter]).ToComplex();
                    // C# does not allow a direct conversion from Complex to an unconstrained X, so
                    // the value is boxed and then unboxed. This throws InvalidCastException if X
                    // is not Complex.
                    retVal = (X)(object)cv;
                }
                else
                    retVal = (X)(payload[parameter]);

            }
            else
                retVal = (X)(payload[parameter]);
            return retVal;
        }


        /// <summary>
        /// Writes the value and its type key as a pair, which GetGenericParameterValue expects.
        /// Only Complex is encoded; every other X, including decimal and the indexed types, is
        /// stored as the boxed value.
        /// </summary>
        public static void SetGenericParameterValue(ArgMap payload, string parameter, X value)
        {
            // The type key is rewritten on every call, so it always names the X of the most recent
            // write, even if that write stored a plain value.
            payload[parameter + "Type"] = typeof(X).FullName;
            // This is exact type equality, so Complex? or a subclass does not take the encoding
            // path.
            if (typeof(System.Numerics.Complex) == typeof(X))
            {
                System.Numerics.Complex cv = (System.Numerics.Complex)(object)value;
                // The stored form is whatever ToArgArray returns. The getter later reads it back
                // as an ArgMap.
                payload[parameter] = cv.ToArgArray();
            }
            else
                payload[parameter]=value;
        }

        /// <summary>
        /// Reverses SetGenericArrayValue. The type key chooses the decoder: per-element ArgMaps for
        /// Complex, IndexedDouble and IndexedLong, per-element boxed decimals for decimal, and a
        /// direct cast of the stored object to X[] for everything else.
        /// </summary>
        public static X[] GetGenericArrayValue(ArgMap payload, string parameter)
        {
            X[] retVal = null;
            // Unlike the scalar getter, there is no presence check here. Callers rely on the key
            // having been written alongside the array.
            string strType = (string)payload[parameter + "Type"];


            // The type name comparison ignores case, so a key of "system.numerics.complex" also
            // selects this branch.
            if (string.Compare(typeof(System.Numerics.Complex).FullName, strType, true) == 0)
            {
                ArgList list = (ArgList)payload[parameter];

                // When the list is empty, retVal is never allocated and the method returns null
                // rather than an empty array. The same holds for the indexed and decimal branches
                // below.
                if (list.Count > 0)
                    retVal = new X[list.Count];

                for (int v = 0; v < list.Count; v++)
                {
                    // Every list element must be an ArgMap, as written by the setter's ToArgArray
                    // calls. Any other element makes this cast throw.
                    ArgMap mv = (ArgMap)list[v];
                    System.Numerics.Complex cv = mv.ToComplex();
                    // The type key and X must agree. If the key says Complex but X is some other
                    // type, unboxing here throws InvalidCastException.
                    retVal[v] = (X)(object)cv;
                }

            }
            else if (string.Compare(typeof(IndexedDouble).FullName, strType, true) == 0)
            {
                ArgList list = (ArgList)payload[parameter];

                if (list.Count > 0)
                    retVal = new X[list.Count];

                for (int v = 0; v < list.Count; v++)
                {
                    ArgMap mv = (ArgMap)list[v];
                    // Each element is rebuilt from its ArgMap by the IndexedDouble constructor
                    // that takes an ArgMap.
                    IndexedDouble id = new IndexedDouble(mv);
                    retVal[v] = (X)(object)id;
                }

            }
            else if (string.Compare(typeof(IndexedLong).FullName, strType, true) == 0)
            {
                ArgList list = (ArgList)payload[parameter];

                if (list.Count > 0)
                    retVal = new X[list.Count];

                for (int v = 0; v < list.Count; v++)
                {
                    ArgMap mv = (ArgMap)list[v];
                    // This mirrors the IndexedDouble branch, using the IndexedLong constructor
                    // that takes an ArgMap.
                    IndexedLong id = new IndexedLong (mv);
                    retVal[v] = (X)(object)id;
                }

            }
            else if (string.Compare(typeof(decimal).FullName, strType, true) == 0)
            {
                ArgList list = (ArgList)payload[parameter];

                if (list.Count > 0)
                    retVal = new X[list.Count];

                for (int v = 0; v < list.Count; v++)
                {
                    // This unboxes, so each element must be a boxed decimal exactly. The setter's
                    // decimal branch is what ensures that.
                    decimal d = (decimal)list[v];
                    retVal[v] = (X)(object)d;
                }

            }

            else
                retVal = (X[])payload[parameter];
            return retVal;
        }

        /// <summary>
        /// Stores an array together with its type key, which GetGenericArrayValue reads to choose a
        /// decoder. Complex and the indexed types become an ArgList of per-element ToArgArray
        /// results, decimal becomes an ArgList of boxed decimals, and any other X[] is stored as
        /// the array object itself.
        /// </summary>
        public static void SetGenericArrayValue(ArgMap payload, string parameter, X[] value)
        {
            // The type key is written before the data, and on every path, so it matches the branch
            // taken below.
            payload[parameter + "Type"] = typeof(X).FullName;
            if (typeof(System.Numerics.Complex) == typeof(X))
            {
                ArgList list = new ArgList();

                // The encoding branches read value.Length, so value must not be null on these
                // paths. The final else branch stores whatever it is given.
                for (int i = 0; i < value.Length; i++)
                {
                    System.Numerics.Complex cv = (System.Numerics.Complex)(object)value[i];
                    // Elements are appended in array order, which the getter relies on when it
                    // fills retVal[v] from list[v].
                    list.Add(cv.ToArgArray());
                }
                payload[parameter] = list;
            }
            else if (typeof(IndexedDouble) == typeof(X))
            {
                ArgList list = new ArgList();

                for (int i = 0; i < value.Length; i++)
                {
                    IndexedDouble cv = (IndexedDouble)(object)value[i];
                    list.Add(cv.ToArgArray());
                }
                payload[parameter] = list;
            }
            else if (typeof(IndexedLong) == typeof(X))
            {
                ArgList list = new ArgList();

                for (int i = 0; i < value.Length; i++)
                {
                    IndexedLong cv = (IndexedLong)(object)value[i];
                    list.Add(cv.ToArgArray()) ;
                }
                payload[parameter] = list;
            }

            else if (typeof(decimal) == typeof(X))
            {
                ArgList list = new ArgList();

                for (int i = 0; i < value.Length; i++)
                {
                    // Each decimal is boxed into the list. The getter's (decimal)list[v] unboxing
                    // depends on the elements keeping this exact type.
                    list.Add((decimal)(object)value[i]);
                }
                payload[parameter] = list;
            }

            else
                payload[parameter] = value;
        }


        /// <summary>
        /// The value this class treats as "no value" for X. For the built-in numeric types it is
        /// zero of that exact type, for example 0.0f for float, so that it unboxes to X. For
        /// Complex, IndexedDouble and IndexedLong it is default(X): zero for Complex and null for
        /// the indexed types. Any other X throws BenchVueException.
        /// </summary>
        public static X NullValue { 
            // The value has to go through object because C# cannot convert a literal of type
            // double, float and so on straight to an unconstrained X.
            get{
                X retVal;
                Type XType= typeof(X);
                // Type.GetTypeCode returns Object for Complex, IndexedDouble and IndexedLong, so
                // those reach the default branch. Byte and the unsigned types have their own
                // codes, which no case handles, so they also fall to default and throw.
                switch (Type.GetTypeCode(XType))
                {
                    case TypeCode.Double:
                    {
                        Double d = 0.0;
                        object od = d;
                        retVal = (X)od;
                        break;
                    }
                    case TypeCode.Single:
                    {
                        float f = 0.0f;
                        object od = f;
                        retVal = (X)od;
                        break;
                    }
                    case TypeCode.Decimal:
                    {
                        // This is decimal zero with scale 0, the same value as 0m.
                        decimal d = new decimal(0);
                        object od = d;
                        retVal = (X)od;
                        break;
                    }
                    case TypeCode.Int32:
                    {
                        int i = 0;
                        object od = i;
                        retVal = (X)od;
                        break;
                    }
                    case TypeCode.Int16:
                    {
                        short i = 0;
                        object od = i;
                        retVal = (X)od;
                        break;
                    }
                    case TypeCode.Int64:
                    {
                        long i = 0;
                        object od = i;
                        retVal = (X)od;
                        break;
                    }
                    default:
                        if (typeof(System.Numerics.Complex) == XType || typeof(IndexedDouble) == XType || typeof(IndexedLong) == XType)
                        {
                            // default(X) here gives zero for Complex and whatever default the
                            // indexed types have. No constructor is run.
                            retVal = default(X);
                        }
                        else
                            throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
                        break;
                }

                return retVal;
            }

        }

        /// <summary>
        /// Lowest limit for X. For IndexedDouble and IndexedLong both parts take their own minimum,
        /// which is Int32.MinValue for the first argument and the value type's minimum for the
        /// second. Complex yields the same zero value as NullValue.
        /// </summary>
        public static X MinValue
        {
            // Uses an if-chain on exact type rather than the type-code switch of NullValue, with
            // the same set of supported types.
            get
            {
                X retVal;
                Type XType = typeof(X);
                if (XType == typeof(Double))
                {
                    // Double.MinValue is the most negative finite double, about
                    // -1.7976931348623157E+308, not the smallest positive double.
                    Double d = Double.MinValue;
                    object od = d;
                    retVal = (X)od;
                }
                else if (XType == typeof(System.Single))
                {
                    // This is likewise the most negative finite float, about -3.4028235E+38, not
                    // the float closest to zero.
                    float d = Single.MinValue;
                    object od = d;
                    retVal = (X)od;
                }
                else if (XType == typeof(decimal))
                {

                    decimal d = Decimal.MinValue;
                    object od = d;
                    retVal = (X)od;
                }
                else if (XType == typeof(int))
                {
                    int d = Int32.MinValue;
                    object od = d;
                    retVal = (X)od;
                }
                else if (XType == typeof(short))
                {

                    short d = Int16.MinValue;
                    object od = d;
                    retVal = (X)od;
                }
                else if (XType == typeof(long))
                {

                    long d = Int64.MinValue;
                    object od = d;
                    retVal = (X)od;
                }
                else if (typeof(System.Numerics.Complex) == XType)
                {
                    retVal = default(X);
                }
                else if (typeof(IndexedDouble) == XType)
                {
                    IndexedDouble  id = new IndexedDouble(Int32.MinValue,Double.MinValue);
                    object od = id;
                    retVal = (X)od;
                }
                else if (typeof(IndexedLong) == XType)
                {
                    IndexedLong id = new IndexedLong(Int32.MinValue, Int64.MinValue);
                    object od = id;
                    retVal = (X)od;
                }
                else
                    throw new BenchVueException(XType.ToString() + " Data Type is not supported !");

                return retVal;
            }

        }


        /// <summary>
        /// Highest limit for X, with the same set of types as MinValue. Each primitive gives its
        /// MaxValue. Complex gives Double.MaxValue for both its real and imaginary parts. The
        /// indexed types pair Int32.MaxValue with the maximum of their value type. Any other X
        /// throws the "not supported" exception.
        /// </summary>
        public static X MaxValue
        {
            get
            {
                X retVal;
                Type XType = typeof(X);
                if (XType == typeof(Double))
                {
                    double b = Double.MaxValue;
                    object od = b;
                    retVal = (X)od;
                }
                else if (XType == typeof(System.Single))
                {
                    float b = Single.MaxValue;
                    object od = b;
                    retVal = (X)od;
                }
                else if (XType == typeof(decimal))
                {
                    decimal b = Decimal.MaxValue;
                    object od = b;
                    retVal = (X)od;
                }
                else if (XType == typeof(int))
                {
                    int b = Int32.MaxValue;
                    object od = b;
                    retVal = (X)od;
                }
                else if (XType == typeof(short))
                {
                    short b = Int16.MaxValue;
                    object od = b;
                    retVal = (X)od;
                }
                else if (XType == typeof(long))
                {
                    long b = Int64.MaxValue;
                    object od = b;
                    retVal = (X)od;
                }
                else if (typeof(System.Numerics.Complex) == XType)
                {
                    // Unlike MinValue, which gives zero for Complex, this gives a value whose two
                    // parts are both the largest finite double.
                    System.Numerics.Complex b = new Complex(Double.MaxValue, Double.MaxValue);
                    object od = b;
                    retVal = (X)od;
                }
                else if (typeof(IndexedDouble) == XType)
                {
                    IndexedDouble id = new IndexedDouble(Int32.MaxValue, Double.MaxValue);
                    object od = id;
                    retVal = (X)od;
                }
                else if (typeof(IndexedLong) == XType)
                {
                    IndexedLong id = new IndexedLong(Int32.MaxValue, Int64.MaxValue);
                    object od = id;
                    retVal = (X)od;
                }
                else
                    throw new BenchVueException(XType.ToString() + " Data Type is not supported !");

                return retVal;
            }

        }


        /// <summary>
        /// Adds two values of the same type T. Complex throws here, even though Add(T, int) accepts
        /// it. The short branch adds in int and casts back, so in the default unchecked context the
        /// sum wraps: 30000 + 30000 is 60000, which becomes -5536. The int and long branches wrap
        /// likewise.
        /// </summary>
        public static T Add<T>(T a, T b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            else if (XType == typeof(System.Double))
                return (T)(object)((Double)(object)a + (Double)(object)b);
            else if (XType == typeof(System.Single))
                return (T)(object)((float)(object)a + (float)(object)b);
            else if (XType == typeof(System.Decimal))
                return (T)(object)((decimal)(object)a + (decimal)(object)b);
            else if (XType == typeof(System.Int32))
                return (T)(object)((Int32)(object)a + (Int32)(object)b);
            else if (XType == typeof(System.Int16))
                return (T)(object)(Int16)((Int16)(object)a + (Int16)(object)b);
            else if (XType == typeof(System.Int64))
                return (T)(object)((Int64)(object)a + (Int64)(object)b);
            else if (typeof(IndexedDouble) == XType)
            {
                IndexedDouble id1= (IndexedDouble)(object)a;
                IndexedDouble id2 = (IndexedDouble)(object)b;
                // The sum comes from the + operator that IndexedDouble itself defines. IndexedLong
                // below works the same way.
                return (T)(object)(id1 + id2);
            }
            else if (typeof(IndexedLong) == XType)
            {
                IndexedLong id1 = (IndexedLong)(object)a;
                IndexedLong id2 = (IndexedLong)(object)b;
                return (T)(object)(id1 + id2);
            }
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
        }


        /// <summary>
        /// Adds an int offset to a value of any supported T, Complex included.
        /// </summary>
        public static T Add<T>(T a, int b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
            {
                // The int becomes the real part of a Complex with a zero imaginary part, so only
                // the real part shifts: (1+2i) + 3 gives 4+2i.
                System.Numerics.Complex x=new System.Numerics.Complex(b,0);
                System.Numerics.Complex y= (System.Numerics.Complex)(object)a;
                System.Numerics.Complex ret=y+x;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Double))
            {
                double x = (Double)(object)a;
                // The int widens to double exactly before the addition.
                Double ret = x + b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Single))
            {
                float  x = (float)(object)a;
                // The int is converted to float before adding, and a float holds only 24 bits of
                // mantissa, so a b of 16777217 enters the sum as 16777216.
                float ret = x + b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Decimal))
            {
                decimal  x = (decimal)(object)a;
                // int converts to decimal exactly, so the only rounding is the decimal addition
                // itself.
                decimal ret = x + b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int32))
            {
                int x = (Int32)(object)a;
                // In an unchecked context, int.MaxValue + 1 wraps to int.MinValue rather than
                // throwing.
                int ret = x + b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int16))
            {
                Int16 x = (Int16)(object)a;
                // x + b is computed as int and then narrowed, so 32767 + 1 gives 32768, which
                // narrows to -32768.
                Int16 ret = (Int16)(x + b);
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int64))
            {
                Int64 x = (Int64)(object)a;
                // b widens to long before the addition.
                Int64 ret = x + b;
                return (T)(object)ret;
            }
            else if (typeof(IndexedDouble) == XType)
            {
                IndexedDouble x = (IndexedDouble)(object)a;
                // This relies on IndexedDouble defining a + operator with an int right-hand
                // operand. IndexedLong below depends on the same.
                return (T)(object)(x + b);
            }
            else if (typeof(IndexedLong) == XType)
            {
                IndexedLong x = (IndexedLong)(object)a;
                return (T)(object)(x + b);
            }
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
        }



        /// <summary>
        /// Subtracts b from a, with the same type rules as Add(T, T): Complex throws, and short is
        /// computed in int and then narrowed, so it can wrap.
        /// </summary>
        public static T Subtract<T>(T a, T b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            else if (XType == typeof(System.Double))
                return (T)(object)((Double)(object)a - (Double)(object)b);
            else if (XType == typeof(System.Single))
                return (T)(object)((float)(object)a - (float)(object)b);
            else if (XType == typeof(System.Decimal))
                return (T)(object)((decimal)(object)a - (decimal)(object)b);
            else if (XType == typeof(System.Int32))
                return (T)(object)((Int32)(object)a - (Int32)(object)b);
            else if (XType == typeof(System.Int16))
                return (T)(object)(Int16)((Int16)(object)a - (Int16)(object)b);
            else if (XType == typeof(System.Int64))
                return (T)(object)((Int64)(object)a - (Int64)(object)b);
            else if (typeof(IndexedDouble) == XType)
            {
                IndexedDouble x =(IndexedDouble)(object)a;
                IndexedDouble y =(IndexedDouble)(object)b;
                // The difference comes from the minus operator that each indexed type defines.
                return (T)(object)(x - y);
            }
            else if (typeof(IndexedLong) == XType)
            {
                IndexedLong x = (IndexedLong)(object)a;
                IndexedLong y = (IndexedLong)(object)b;
                return (T)(object)(x - y);
            }
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            
        }

        /// <summary>
        /// Computes a minus b in T, then returns it as a long. For double and float, the cast
        /// truncates toward zero: 5.9 - 1.2 is 4.7, which becomes 4, and a difference of -4.7
        /// becomes -4. A decimal difference outside the long range throws OverflowException. Short
        /// operands are promoted and subtracted in int, so they cannot wrap.
        /// </summary>
        public static long SubtractToLong<T>(T a, T b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            else if (XType == typeof(System.Double))
                return  (Int64)((Double)(object)a - (Double)(object)b);
            else if (XType == typeof(System.Single))
                return (Int64)((float)(object)a - (float)(object)b);
            else if (XType == typeof(System.Decimal))
                return (Int64)((decimal)(object)a - (decimal)(object)b);
            else if (XType == typeof(System.Int32))
                return ((Int32)(object)a - (Int32)(object)b);
            else if (XType == typeof(System.Int16))
                return ((Int16)(object)a - (Int16)(object)b);
            else if (XType == typeof(System.Int64))
                return ((Int64)(object)a - (Int64)(object)b);
            else if (typeof(IndexedDouble) == XType)
            {
                IndexedDouble x = (IndexedDouble)(object)a;
                IndexedDouble y = (IndexedDouble)(object)b;
                // For the indexed types, only the Indexer of the difference is returned; the other
                // part of the result is dropped.
                return (x - y).Indexer;
            }
            else if (typeof(IndexedLong) == XType)
            {
                IndexedLong x = (IndexedLong)(object)a;
                IndexedLong y = (IndexedLong)(object)b;
                return (x - y).Indexer;
            }
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            
        }



        /// <summary>
        /// Multiplies two values of the same type T. Complex throws. Short is multiplied in int and
        /// then narrowed, and int and long wrap on overflow in an unchecked context.
        /// </summary>
        public static T Multiply<T>(T a, T b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            else if (XType == typeof(System.Double))
                return (T)(object)((Double)(object)a * (Double)(object)b);
            else if (XType == typeof(System.Single))
                return (T)(object)((Single)(object)a * (Single)(object)b);
            else if (XType == typeof(System.Decimal))
                return (T)(object)((Decimal)(object)a * (Decimal)(object)b);
            else if (XType == typeof(System.Int32))
                return (T)(object)((Int32)(object)a * (Int32)(object)b);
            else if (XType == typeof(System.Int16))
                return (T)(object)(Int16)((Int16)(object)a * (Int16)(object)b);
            else if (XType == typeof(System.Int64))
                return (T)(object)((Int64)(object)a * (Int64)(object)b);
            else if (typeof(IndexedDouble) == XType)
            {
                IndexedDouble x = (IndexedDouble)(object)a;
                IndexedDouble y = (IndexedDouble)(object)b;
                // The product comes from the * operator that each indexed type defines.
                return (T)(object)(x * y);
            }
            else if (typeof(IndexedLong) == XType)
            {
                IndexedLong x = (IndexedLong)(object)a;
                IndexedLong y = (IndexedLong)(object)b;
                return (T)(object)(x * y);
            }
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
         }

        /// <summary>
        /// Scales a value of any supported T, Complex included, by an int factor.
        /// </summary>
        public static T Multiply<T>(T a, int b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
            {
                // The factor becomes the real number b+0i, so both parts of a scale evenly: (1+2i)
                // * 3 gives 3+6i.
                System.Numerics.Complex x = new System.Numerics.Complex(b, 0);
                System.Numerics.Complex y = (System.Numerics.Complex)(object)a;
                System.Numerics.Complex ret = y*x;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Double))
            {
                double x = (Double)(object)a;
                Double ret = x * b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Single))
            {
                float x = (float)(object)a;
                float ret = x * b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Decimal))
            {
                decimal x = (decimal)(object)a;
                decimal ret = x * b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int32))
            {
                int x = (Int32)(object)a;
                // int.MaxValue * 2 wraps to -2 in an unchecked context.
                int ret = x*b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int16))
            {
                Int16 x = (Int16)(object)a;
                // The product is formed in int and then narrowed: 200 * 200 is 40000, which
                // becomes -25536 as a short.
                Int16 ret = (Int16)(x * b);
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int64))
            {
                Int64 x = (Int64)(object)a;
                Int64 ret = x * b;
                return (T)(object)ret;
            }
            else if (typeof(IndexedDouble) == XType)
            {
                IndexedDouble x = (IndexedDouble)(object)a;
                // This relies on an IndexedDouble * int operator. IndexedLong below has the same
                // dependency.
                return (T)(object)(x*b);
            }
            else if (typeof(IndexedLong) == XType)
            {
                IndexedLong x = (IndexedLong)(object)a;
                return (T)(object)(x * b);
            }
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
        }

        /// <summary>
        /// Same as Multiply(T, int) but with a long factor. The int branch is the one place where
        /// the factor itself is narrowed.
        /// </summary>
        public static T Multiply<T>(T a, long b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
            {
                // The long factor converts to double for the real part, so factors above 2^53 may
                // round.
                System.Numerics.Complex x = new System.Numerics.Complex(b, 0);
                System.Numerics.Complex y = (System.Numerics.Complex)(object)a;
                System.Numerics.Complex ret = y * x;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Double))
            {
                double x = (Double)(object)a;
                // long to double is an implicit conversion that can lose precision for magnitudes
                // above 2^53.
                Double ret = x * b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Single))
            {
                float x = (float)(object)a;
                float ret = x * b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Decimal))
            {
                decimal x = (decimal)(object)a;
                decimal ret = x * b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int32))
            {
                int x = (Int32)(object)a;
                // b is cast to int before multiplying, so in an unchecked context only its low 32
                // bits reach the product.
                int ret = x * (int)b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int16))
            {
                Int16 x = (Int16)(object)a;
                // The multiplication happens in long, and only the result is narrowed to short.
                Int16 ret = (Int16)(x * b);
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int64))
            {
                Int64 x = (Int64)(object)a;
                // long * long wraps on overflow in an unchecked context.
                Int64 ret = x * b;
                return (T)(object)ret;
            }
            else if (typeof(IndexedDouble) == XType)
            {
                IndexedDouble x = (IndexedDouble)(object)a;
                return (T)(object)(x * b);
            }
            else if (typeof(IndexedLong) == XType)
            {
                IndexedLong x = (IndexedLong)(object)a;
                return (T)(object)(x * b);
            }
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
        }


        /// <summary>
        /// Divides a by b in T. Complex throws. Integer and decimal division by zero throw
        /// DivideByZeroException, while double and float give infinity or NaN. Integer results
        /// truncate toward zero, for example 7 / 2 is 3.
        /// </summary>
        public static T Divide<T>(T a, T b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            else if (XType == typeof(System.Double))
                return (T)(object)((Double)(object)a / (Double)(object)b);
            else if (XType == typeof(System.Single))
                return (T)(object)((Single)(object)a / (Single)(object)b);
            else if (XType == typeof(System.Decimal))
                return (T)(object)((Decimal)(object)a / (Decimal)(object)b);
            else if (XType == typeof(System.Int32))
                return (T)(object)((Int32)(object)a / (Int32)(object)b);
            else if (XType == typeof(System.Int16))
                return (T)(object)(Int16)((Int16)(object)a / (Int16)(object)b);
            else if (XType == typeof(System.Int64))
                return (T)(object)((Int64)(object)a / (Int64)(object)b);
            else if (typeof(IndexedDouble) == XType)
            {
                IndexedDouble x = (IndexedDouble)(object)a;
                IndexedDouble y = (IndexedDouble)(object)b;
                // The quotient comes from the / operator that each indexed type defines.
                return (T)(object)(x / y);
            }
            else if (typeof(IndexedLong) == XType)
            {
                IndexedLong x = (IndexedLong)(object)a;
                IndexedLong y = (IndexedLong)(object)b;
                return (T)(object)(x / y);
            }
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
           
        }



        /// <summary>
        /// Divides a value of any supported T, Complex included, by an int. A zero b throws for the
        /// integer and decimal types, but yields infinity or NaN for double and float.
        /// </summary>
        public static T Divide<T>(T a, int b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
            {
                System.Numerics.Complex x = new System.Numerics.Complex(b, 0);
                System.Numerics.Complex y = (System.Numerics.Complex)(object)a;
                // The divisor is the real number b+0i, so each part is divided by b: (6+4i) / 2
                // gives 3+2i.
                System.Numerics.Complex ret =y/x;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Double))
            {
                double x = (Double)(object)a;
                Double ret = x / b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Single))
            {
                float x = (float)(object)a;
                float ret = x / b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Decimal))
            {
                decimal x = (decimal)(object)a;
                decimal ret = x / b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int32))
            {
                int x = (Int32)(object)a;
                // Integer division truncates toward zero: 7 / 2 gives 3, and -7 / 2 gives -3.
                int ret = x / b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int16))
            {
                Int16 x = (Int16)(object)a;
                // The quotient is formed in int and then narrowed, so Int16.MinValue / -1 is
                // 32768, which becomes -32768.
                Int16 ret = (Int16)(x / b);
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int64))
            {
                Int64 x = (Int64)(object)a;
                Int64 ret = x / b;
                return (T)(object)ret;
            }
            else if (typeof(IndexedDouble) == XType)
            {
                IndexedDouble x = (IndexedDouble)(object)a;
                // This relies on an IndexedDouble / int operator. IndexedLong below has the same
                // dependency.
                return (T)(object)(x / b); 
            }
            else if (typeof(IndexedLong) == XType)
            {
                IndexedLong x = (IndexedLong)(object)a;
                return (T)(object)(x / b);
            }
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
        }

        /// <summary>
        /// Same as Divide(T, int) but with a long divisor, which every branch uses at full width.
        /// </summary>
        public static T Divide<T>(T a, long b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
            {
                System.Numerics.Complex x = new System.Numerics.Complex(b, 0);
                System.Numerics.Complex y = (System.Numerics.Complex)(object)a;
                // The long divisor becomes the real part of a Complex, converted to double.
                System.Numerics.Complex ret = y / x;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Double))
            {
                double x = (Double)(object)a;
                Double ret = x / b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Single))
            {
                float x = (float)(object)a;
                float ret = x / b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Decimal))
            {
                decimal x = (decimal)(object)a;
                decimal ret = x / b;
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int32))
            {
                int x = (Int32)(object)a;
                // Divided as long, so the whole divisor counts.
                int ret = (int)(x / b);
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int16))
            {
                Int16 x = (Int16)(object)a;
                // The division happens in long, and only the quotient is narrowed to short.
                Int16 ret = (Int16)(x / b);
                return (T)(object)ret;
            }
            else if (XType == typeof(System.Int64))
            {
                Int64 x = (Int64)(object)a;
                // long / long truncates toward zero, and a zero divisor throws
                // DivideByZeroException.
                Int64 ret = x / b;
                return (T)(object)ret;
            }
            else if (typeof(IndexedDouble) == XType)
            {
                IndexedDouble x = (IndexedDouble)(object)a;
                return (T)(object)(x / b);
            }
            else if (typeof(IndexedLong) == XType)
            {
                IndexedLong x = (IndexedLong)(object)a;
                return (T)(object)(x / b);
            }
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
        }

        /// <summary>
        /// Tests exact equality with each type's == operator, with no tolerance. So 0.1 + 0.2 does
        /// not equal 0.3 as doubles, NaN never equals itself, 0.0 equals -0.0, and 1.0m equals
        /// 1.00m.
        /// </summary>
        public static bool EqualTo<T>(T a,T b)
        {
            Type nType = typeof(T);

            if (nType == typeof(System.Numerics.Complex))
            {
                System.Numerics.Complex va = (System.Numerics.Complex)(object)a;
                System.Numerics.Complex vb = (System.Numerics.Complex)(object)b;
                // Two Complex values are equal only when both their real and their imaginary parts
                // are equal.
                return va == vb;
            }
            else if (nType == typeof(System.Double))
            {
                double  va = (double)(object)a;
                double  vb = (double)(object)b;
                return va == vb;
            }
            else if (nType == typeof(IndexedDouble))
            {
                var va = (IndexedDouble)(object)a;
                var vb = (IndexedDouble)(object)b;
                // The result is whatever == the IndexedDouble type defines; IndexedLong below
                // works the same way.
                return va == vb;
            }
            else if (nType == typeof(IndexedLong))
            {
                var va = (IndexedLong)(object)a;
                var vb = (IndexedLong)(object)b;
                return va == vb;
            }
            else if (nType == typeof(System.Single))
            {
                float va = (float)(object)a;
                float vb = (float)(object)b;
                return va == vb;
            }
            else if (nType == typeof(System.Decimal))
            {
                decimal va = (decimal)(object)a;
                decimal vb = (decimal)(object)b;
                return va == vb;
            }
            else if (nType == typeof(System.Int32))
            {
                int va = (Int32)(object)a;
                int vb = (Int32)(object)b;
                return va ==vb;
            }

            else if (nType == typeof(System.Int16))
            {
                Int16 va = (Int16)(object)a;
                Int16 vb = (Int16)(object)b;
                return va==vb;
                
            }
            else if (nType == typeof(System.Int64))
            {
                Int64 va = (Int64)(object)a;
                Int64 vb = (Int64)(object)b;
                return va == vb;
            }
            else
                throw new BenchVueException(nType.ToString() + " Data Type is not supported !");
        }

        /// <summary>
        /// For the numeric types, the "null" value is zero, which is what NullValue produces. For
        /// Complex and the indexed types, the check is a null test instead.
        /// </summary>
        public static bool IsEqualToNull<T>(T a)
        {
            Type nType = typeof(T);

            if (nType == typeof(System.Numerics.Complex) || nType == typeof(IndexedDouble) || nType == typeof(IndexedLong))
            {
                // For a value type such as Complex, comparing an unconstrained T with null is
                // always false, so a Complex never counts as null.
                if (a == null)
                    return true;
                else
                    return false;

            }
            else if (nType == typeof(System.Double))
            {
                double va = (double)(object)a;
                // -0.0 == 0.0 is true, so negative zero also counts as null here.
                if (va == 0.0)
                    return true;
                else
                    return false;
            }
            else if (nType == typeof(System.Single))
            {
                float va = (float)(object)a;
                // The float widens to double for this comparison; both zeros still match.
                if (va == 0.0)
                    return true;
                else
                    return false;
            }
            else if (nType == typeof(System.Decimal))
            {
                decimal va = (decimal)(object)a;
                if (va == 0)
                    return true;
                else
                    return false;
            }
            else if (nType == typeof(System.Int32))
            {
                int va = (Int32)(object)a;
                if (va == 0)
                    return true;
                else
                    return false;
            }

            else if (nType == typeof(System.Int16))
            {
                Int16 va = (Int16)(object)a;
                if (va == 0)
                    return true;
                else
                    return false;
            }
            else if (nType == typeof(System.Int64))
            {
                Int64 va = (Int64)(object)a;
                if (va == 0)
                    return true;
                else
                    return false;
            }
            else
                throw new BenchVueException(nType.ToString() + " Data Type is not supported !");
        }

          /// <summary>
          /// Tests for zero. It matches IsEqualToNull for the primitive types, but checks only the
          /// Indexer of the indexed types and never reports a Complex as zero.
          /// </summary>
          public static bool IsEqualToZERO<T>(T a)
        {
            Type nType = typeof(T);
            if(nType==typeof(IndexedDouble))
            {
                var va = (IndexedDouble)(object)a;
                // Only the Indexer is tested, so an IndexedDouble whose other part is non-zero
                // still counts as zero.
                if (va.Indexer == 0)
                    return true;
                else
                    return false;

            }
            // A plain if rather than else-if behaves the same here, because the IndexedDouble
            // branch above always returns.
            if (nType == typeof(IndexedLong))
            {
                var va = (IndexedLong)(object)a;
                if (va.Indexer == 0)
                    return true;
                else
                    return false;

            }
            else if (nType == typeof(System.Numerics.Complex))
            {
                // Even 0+0i returns false.
                return false;
            }
            else if (nType == typeof(System.Double))
            {
                double va = (double)(object)a;
                if (va == 0.0)
                    return true;
                else
                    return false;
            }
            else if (nType == typeof(System.Single))
            {
                float va = (float)(object)a;
                if (va == 0.0)
                    return true;
                else
                    return false;
            }
            else if (nType == typeof(System.Decimal))
            {
                decimal va = (decimal)(object)a;
                if (va == 0)
                    return true;
                else
                    return false;
            }
            else if (nType == typeof(System.Int32))
            {
                int va = (Int32)(object)a;
                if (va == 0)
                    return true;
                else
                    return false;
            }

            else if (nType == typeof(System.Int16))
            {
                Int16 va = (Int16)(object)a;
                if (va == 0)
                    return true;
                else
                    return false;
            }
            else if (nType == typeof(System.Int64))
            {
                Int64 va = (Int64)(object)a;
                if (va == 0)
                    return true;
                else
                    return false;
            }
            else
                throw new BenchVueException(nType.ToString() + " Data Type is not supported !");
        }


        /// <summary>
        /// Strict ordering by each type's &lt; operator. Complex has no ordering and throws. Any
        /// comparison involving a double or float NaN is false.
        /// </summary>
        public static bool LessThan<T>(T a, T b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            else if (XType == typeof(System.Double))
                return (Double)(object)a < (Double)(object)b;
            else if (XType == typeof(IndexedDouble))
                return (IndexedDouble)(object)a < (IndexedDouble)(object)b;
            else if (XType == typeof(IndexedLong))
                return (IndexedLong)(object)a < (IndexedLong)(object)b;
            else if (XType == typeof(System.Single))
                return (float)(object)a < (float)(object)b;
            else if (XType == typeof(System.Decimal))
                return (decimal)(object)a < (decimal)(object)b;
            else if (XType == typeof(System.Int32))
                return (Int32)(object)a < (Int32)(object)b;
            else if (XType == typeof(System.Int16))
                return (Int16)(object)a < (Int16)(object)b;
            else if (XType == typeof(System.Int64))
                return (Int64)(object)a < (Int64)(object)b;
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
        }

        /// <summary>
        /// Same dispatch as LessThan but with &lt;=, so NaN is still never less than or equal to
        /// anything.
        /// </summary>
        public static bool LessThanEqualTo<T>(T a, T b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            else if (XType == typeof(System.Double))
                return (Double)(object)a <= (Double)(object)b;
            else if (XType == typeof(IndexedDouble))
                return (IndexedDouble)(object)a <= (IndexedDouble)(object)b;
            else if (XType == typeof(IndexedLong))
                return (IndexedLong)(object)a <= (IndexedLong)(object)b;
            else if (XType == typeof(System.Single))
                return (float)(object)a <= (float)(object)b;
            else if (XType == typeof(System.Decimal))
                return (decimal)(object)a <= (decimal)(object)b;
            else if (XType == typeof(System.Int32))
                return (Int32)(object)a <= (Int32)(object)b;
            else if (XType == typeof(System.Int16))
                return (Int16)(object)a <= (Int16)(object)b;
            else if (XType == typeof(System.Int64))
                return (Int64)(object)a <= (Int64)(object)b;
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
        }

        /// <summary>
        /// Same dispatch as LessThan with &gt;. Note that GreaterThan(a, b) and LessThanEqualTo(a,
        /// b) can both be false when NaN is involved.
        /// </summary>
        public static bool GreaterThan<T>(T a, T b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            else if (XType == typeof(System.Double))
                return (Double)(object)a > (Double)(object)b;
            else if (XType == typeof(IndexedDouble))
                return (IndexedDouble)(object)a > (IndexedDouble)(object)b;
            else if (XType == typeof(IndexedLong))
                return (IndexedLong)(object)a > (IndexedLong)(object)b;
            else if (XType == typeof(System.Single))
                return (float)(object)a > (float)(object)b;
            else if (XType == typeof(System.Decimal))
                return (decimal)(object)a > (decimal)(object)b;
            else if (XType == typeof(System.Int32))
                return (Int32)(object)a > (Int32)(object)b;
            else if (XType == typeof(System.Int16))
                return (Int16)(object)a > (Int16)(object)b;
            else if (XType == typeof(System.Int64))
                return (Int64)(object)a > (Int64)(object)b;
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
        }

        /// <summary>
        /// Same dispatch as LessThan with &gt;=. Indexed types use their own &gt;= operator.
        /// </summary>
        public static bool GreaterThanEqualTo<T>(T a, T b)
        {
            Type XType = typeof(T);
            if (XType == typeof(System.Numerics.Complex))
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            else if (XType == typeof(System.Double))
                return (Double)(object)a >= (Double)(object)b;
            else if (XType == typeof(IndexedDouble))
                return (IndexedDouble)(object)a >= (IndexedDouble)(object)b;
            else if (XType == typeof(IndexedLong))
                return (IndexedLong)(object)a >= (IndexedLong)(object)b;
            else if (XType == typeof(System.Single))
                return (float)(object)a >= (float)(object)b;
            else if (XType == typeof(System.Decimal))
                return (decimal)(object)a >= (decimal)(object)b;
            else if (XType == typeof(System.Int32))
                return (Int32)(object)a >= (Int32)(object)b;
            else if (XType == typeof(System.Int16))
                return (Int16)(object)a >= (Int16)(object)b;
            else if (XType == typeof(System.Int64))
                return (Int64)(object)a >= (Int64)(object)b;
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
        }

        /// <summary>
        /// Returns a byte count per element: 8 for double and long, 4 for int and float, 2 for
        /// short, 1 for byte, and 16 for decimal and Complex. IndexedDouble and IndexedLong both
        /// give 12, counted as an int plus eight bytes. Byte is accepted here, unlike in the other
        /// members.
        /// </summary>
        public static int Sizeof(Type XType)
        {


            // Any type not listed falls through and returns 0 rather than throwing.
            int size=0;


            if (XType == typeof(Double))
                size = sizeof(Double);
            else if (XType == typeof(Int64))
                size = sizeof(Int64);
            else if (XType == typeof(Int32))
                size = sizeof(Int32);
            else if (XType == typeof(Int16))
                size = sizeof(Int16);
            else if (XType == typeof(Byte))
                size = sizeof(Byte);
            else if (XType == typeof(Single))
                size = sizeof(Single);
            else if (XType == typeof(decimal))
                size = sizeof(decimal);
            else if (XType == typeof(Complex))
                size = sizeof(Double) * 2;
            else if (XType == typeof(IndexedDouble))
                size = sizeof(Int32) + sizeof(Double);
            else if (XType == typeof(IndexedLong))
                size = sizeof(Int32) + sizeof(Double);
            return size;
        }



        /// <summary>
        /// Converts a value of T to long. Floating and decimal values truncate toward zero, so 3.9
        /// gives 3 and -3.9 gives -3. A decimal outside the long range throws OverflowException.
        /// Complex throws.
        /// </summary>
        public static Int64 ConvertToLong<T>(T a)
        {
            Type XType = typeof(T);

            if (XType == typeof(System.Numerics.Complex))
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
            else if (XType == typeof(System.Double))
                return (Int64)(Double)(object)a;
            else if (XType == typeof(System.Single))
                return (Int64)(float)(object)a;
            else if (XType == typeof(System.Decimal))
                return (Int64)(decimal)(object)a ;
            else if (XType == typeof(System.Int32))
                return (Int32)(object)a ;
            else if (XType == typeof(System.Int16))
                return (Int16)(object)a ;
            else if (XType == typeof(System.Int64))
                return (Int64)(object)a ;
            else if (typeof(IndexedDouble) == XType)
            {
                var x = (IndexedDouble)(object)a;
                // Only the Indexer is returned; the other part of the indexed value plays no part
                // in the result.
                return x.Indexer;
            }
            else if (typeof(IndexedLong) == XType)
            {
                var x = (IndexedLong)(object)a;
                return x.Indexer;
            }
            else
                throw new BenchVueException(XType.ToString() + " Data Type is not supported !");
        }

    }
}
