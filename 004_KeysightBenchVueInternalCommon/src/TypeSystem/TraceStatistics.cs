/*
 * Holds summary statistics for one trace: the id, the minimum and maximum points, the first and
 * last X values, the average Y and the length. It converts to and from the ArgMap form used on the
 * communications protocol. X and Y may be System.Numerics.Complex, IndexedDouble, IndexedLong or a
 * plain type. The XType and YType strings written by ToArgArray tell the ArgMap constructor which
 * of these decoders to use, so the two methods must keep the same keys and branch order. Min and
 * Max are TracePoint objects that serialize themselves as nested maps.
 */
namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    using System;
    using System.Linq;
    using System.Numerics;

    using Keysight.BenchVue.Common.TypeSystem;
    using Keysight.CommunicationsFabric.Protocol;

    public class TraceStatistics<X, Y>
    {
        private string _TraceId;
        private TracePoint<X, Y> _Min;
        private TracePoint<X, Y> _Max;

        private X _XStart;
        private X _XLast;
        private Y _Average;
        private Int64 _Length;

        /// <summary>
        /// Unset values use GenericParameterArithmetic NullValue for X and Y, null for the two
        /// points and 0 for Length.
        /// </summary>
        public TraceStatistics()
        {
            this._TraceId = "";
            this._Min = null;
            this._Max = null;
            this._Average = GenericParameterArithmetic<Y>.NullValue;
            this._XStart = GenericParameterArithmetic<X>.NullValue;
            this._XLast = GenericParameterArithmetic<X>.NullValue;
            this._Length = 0;
        }

        /// <summary>
        /// Every key is optional. A missing key leaves its field at the language default for its
        /// type. For example, a map with only TraceId gives Length 0, null Min and Max, and default
        /// X and Y values. TraceId alone falls back to "".
        /// </summary>
        public TraceStatistics(ArgMap args)
        {
            this._TraceId = "";
            if (args.ContainsKey("TraceId"))
            {
                _TraceId = (string)args["TraceId"];
            }

            if (args.ContainsKey("Max"))
            {
                // The nested map is decoded by the TracePoint constructor, which is the reverse of
                // TracePoint.ToArgArray in the method below.
                _Max = new TracePoint<X, Y>((ArgMap)args["Max"]);
            }

            if (args.ContainsKey("Min"))
            {
                _Min = new TracePoint<X, Y>((ArgMap)args["Min"]);
            }

            // Defaults to "". If XType is absent, no type name matches and X values are cast
            // directly.
            string xType = "";
            if (args.ContainsKey("XType"))
            {
                xType = (string)args["XType"];
            }

            if (!string.IsNullOrEmpty(xType) && xType.Contains("Agilent") == true)
            {
                xType = xType.Replace("Agilent", "Keysight");
            }

            // Checked in the same order ToArgArray uses: Complex, IndexedDouble, IndexedLong, then
            // a direct cast. Each special type arrives as a nested ArgMap and is rebuilt here.
            if (typeof(System.Numerics.Complex).FullName.CompareTo(xType) == 0)
            {
                if (args.ContainsKey("XStart"))
                {
                    ArgMap cmap = (ArgMap)args["XStart"];
                    System.Numerics.Complex c = cmap.ToComplex();
                    // Boxing to object lets the value be cast to the type parameter X. The
                    // unboxing works only when X really is the decoded type; otherwise
                    // InvalidCastException is thrown.
                    object o = c;
                    _XStart = (X)o;
                }

                if (args.ContainsKey("XLast"))
                {
                    ArgMap cmap = (ArgMap)args["XLast"];
                    System.Numerics.Complex c = cmap.ToComplex();
                    object o = c;
                    _XLast = (X)o;
                }
            }
            else if (typeof(IndexedDouble).FullName.CompareTo(xType) == 0)
            {
                if (args.ContainsKey("XStart"))
                {
                    ArgMap cmap = (ArgMap)args["XStart"];
                    IndexedDouble c = new IndexedDouble(cmap);
                    object o = c;
                    _XStart = (X)o;
                }

                if (args.ContainsKey("XLast"))
                {
                    ArgMap cmap = (ArgMap)args["XLast"];
                    IndexedDouble c = new IndexedDouble(cmap);
                    object o = c;
                    _XLast = (X)o;
                }
            }
            else if (typeof(IndexedLong).FullName.CompareTo(xType) == 0)
            {
                ArgMap cmap = null;
                IndexedLong c = null;
                object o = null;
                if (args.ContainsKey("XStart"))
                {
                    cmap = (ArgMap)args["XStart"];
                    c = new IndexedLong(cmap);
                    o = c;
                    _XStart = (X)o;
                }

                if (args.ContainsKey("XLast"))
                {
                    cmap = (ArgMap)args["XLast"];
                    c = new IndexedLong(cmap);
                    o = c;
                    _XLast = (X)o;
                }
            }
            else
            {
                if (args.ContainsKey("XStart"))
                {
                    // In the fallback branch the stored value must already be exactly X.
                    _XStart = (X)args["XStart"];
                }

                if (args.ContainsKey("XLast"))
                {
                    _XLast = (X)args["XLast"];
                }
            }

            if (args.ContainsKey("Length"))
            {
                // Length must be stored as Int64. A boxed int or other numeric type fails this
                // unboxing cast.
                _Length = (Int64)args["Length"];
            }

            string yType = "";
            if (args.ContainsKey("YType"))
            {
                yType = (string)args["YType"];
            }

            if (!string.IsNullOrEmpty(yType) && yType.Contains("Agilent") == true)
            {
                yType = yType.Replace("Agilent", "Keysight");
            }

            // Average is decoded by the same four-way choice as X, driven by the normalized YType.
            // An unknown or missing YType falls through to a direct cast.
            if (args.ContainsKey("Average"))
            {
                if (typeof(System.Numerics.Complex).FullName.CompareTo(yType) == 0)
                {
                    ArgMap cmap = (ArgMap)args["Average"];
                    System.Numerics.Complex c = cmap.ToComplex();
                    object o = c;
                    _Average = (Y)o;
                }
                else if (typeof(IndexedDouble).FullName.CompareTo(yType) == 0)
                {
                    ArgMap cmap = (ArgMap)args["Average"];
                    IndexedDouble c = new IndexedDouble(cmap);
                    object o = c;
                    _Average = (Y)o;
                }
                else if (typeof(IndexedLong).FullName.CompareTo(yType) == 0)
                {
                    ArgMap cmap = (ArgMap)args["Average"];
                    IndexedLong c = new IndexedLong(cmap);
                    object o = c;
                    _Average = (Y)o;
                }
                else
                {
                    _Average = (Y)args["Average"];
                }
            }
        }

        public string TraceId
        {
            get { return _TraceId; }
            set { _TraceId = value; }
        }

        public Keysight.BenchVue.Common.TypeSystem.TracePoint<X, Y> Min
        {
            get { return _Min; }
            set { _Min = value; }
        }

        public Keysight.BenchVue.Common.TypeSystem.TracePoint<X, Y> Max
        {
            get { return _Max; }
            set { _Max = value; }
        }

        public Y Average
        {
            get { return _Average; }
            set { _Average = value; }
        }

        public X XStart
        {
            get { return _XStart; }
            set { _XStart = value; }
        }

        public X XLast
        {
            get { return _XLast; }
            set { _XLast = value; }
        }

        public Int64 Length
        {
            get { return _Length; }
            set { _Length = value; }
        }

        /// <summary>
        /// Builds the ArgMap read by the ArgMap constructor. XType and YType carry typeof(X) and
        /// typeof(Y) full names so the reader picks matching decoders. For example, X=double and
        /// Y=double produce XType "System.Double", plain XStart, XLast and Average values, and
        /// Length.
        /// </summary>
        public ArgMap ToArgArray()
        {
            ArgMap args = new ArgMap();
            args.Add("TraceId", this.TraceId);

            // Casting to object makes this a reference null test, which skips any == operator
            // TracePoint may define. The Min and Max entries are written only when the points
            // exist.
            if (((object)_Min) != null)
            {
                args.Add("Min", _Min.ToArgArray());
            }

            if (((object)_Max) != null)
            {
                args.Add("Max", _Max.ToArgArray());
            }

            Type vComplexType = typeof(System.Numerics.Complex);
            args.Add("XType", typeof(X).FullName);
            // For Complex X, both XStart and XLast are written without a null test. A boxed
            // Complex is never null.
            if (typeof(X) == vComplexType)
            {
                object o = _XStart;
                System.Numerics.Complex c = (System.Numerics.Complex)o;
                args.Add("XStart", c.ToArgArray());
                o = _XLast;
                c = (System.Numerics.Complex)o;
                args.Add("XLast", c.ToArgArray());
            }
            else if (typeof(X) == typeof(IndexedDouble))
            {
                object o = new object();
                IndexedDouble id = null;
                // For IndexedDouble and IndexedLong, each X bound is written only when set, so a
                // null bound leaves its key out and the reader keeps the default.
                if (((object)_XStart) != null)
                {
                    o = _XStart;
                    id = (IndexedDouble)o;
                    args.Add("XStart", id.ToArgArray());
                }

                if (((object)_XLast) != null)
                {
                    o = _XLast;
                    id = (IndexedDouble)o;
                    args.Add("XLast", id.ToArgArray());
                }
            }
            else if (typeof(X) == typeof(IndexedLong))
            {
                object o = new object();
                IndexedLong il = null;
                if (((object)_XStart) != null)
                {
                    o = _XStart;
                    il = (IndexedLong)o;
                    args.Add("XStart", il.ToArgArray());
                }

                if (((object)_XLast) != null)
                {
                    o = _XLast;
                    il = (IndexedLong)o;
                    args.Add("XLast", il.ToArgArray());
                }
            }
            else
            {
                // Plain X values are written as they are, including default values.
                args.Add("XStart", _XStart);
                args.Add("XLast", _XLast);
            }

            args.Add("YType", typeof(Y).FullName);
            if (typeof(Y) == vComplexType)
            {
                // For a value-type Y such as Complex, the boxed value is never null, so Average is
                // always written. For reference types, a null Average is left out.
                if (((object)_Average) != null)
                {
                    object o = _Average;
                    System.Numerics.Complex c = (System.Numerics.Complex)o;
                    args.Add("Average", c.ToArgArray());
                }
            }
            else if (typeof(Y) == typeof(IndexedDouble))
            {
                if (((object)_Average) != null)
                {
                    object o = _Average;
                    IndexedDouble id = (IndexedDouble)o;
                    args.Add("Average", id.ToArgArray());
                }
            }
            else if (typeof(Y) == typeof(IndexedLong))
            {
                if (((object)_Average) != null)
                {
                    object o = _Average;
                    IndexedLong il = (IndexedLong)o;
                    args.Add("Average", il.ToArgArray());
                }
            }
            else
            {
                if (((object)_Average) != null)
                {
                    args.Add("Average", _Average);
                }
            }

            // Length is written on every path, as an Int64, which is the type the reader's cast
            // requires.
            args.Add("Length", _Length);

            return args;
        }
    }
}
