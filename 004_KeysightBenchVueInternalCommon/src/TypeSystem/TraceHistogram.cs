/*
 * Holds a histogram of one trace: the trace id, a minimum and maximum of type Y, the bin ranges
 * and per-bin counts. It converts to and from the ArgMap key/value form used on the communications
 * protocol. The ArgMap constructor and ToArgArray use the same keys (TraceId, BinSize, YType, Min,
 * Max, BinRanges), so an object written by ToArgArray can be read back by the constructor.
 * System.Numerics.Complex gets special handling: each complex value is stored as a nested ArgMap
 * and converted back with ToComplex. Every other Y is stored as is.
 */
namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;

    using Keysight.BenchVue.Common.TypeSystem;
    using Keysight.CommunicationsFabric.Protocol;

    public class TraceHistogram<Y>
    {
        private string _TraceId;
        private Y _Min;
        private Y _Max;
        private Y[] _binRange;
        private int[] _binSize;

        /// <summary>
        /// Leaves both bin arrays null. ToArgArray then writes no BinSize or BinRanges entries.
        /// </summary>
        public TraceHistogram()
        {
            this._TraceId = "";
            this._Min = GenericParameterArithmetic<Y>.NullValue;
            this._Max = GenericParameterArithmetic<Y>.NullValue;
            this._binRange = null;
            this._binSize = null;
        }

        /// <summary>
        /// TraceId, YType, Min and Max must be present, because they are read without a key check.
        /// BinSize and BinRanges are optional and stay null when absent.
        /// </summary>
        public TraceHistogram(ArgMap args)
        {
            _TraceId = (string)args["TraceId"];

            if (args.ContainsKey("BinSize"))
            {
                List<int> arrBinSize = new List<int>();
                ArgList arglist = (ArgList)args["BinSize"];
                for (int i = 0; i < arglist.Count; i++)
                {
                    arrBinSize.Add((int)arglist[i]);
                }

                _binSize = arrBinSize.ToArray();
            }

            string yType = (string)args["YType"];

            // Type names containing "Agilent" are rewritten to "Keysight" before the comparison
            // below.
            if (!string.IsNullOrEmpty(yType) && yType.Contains("Agilent") == true)
            {
                yType = yType.Replace("Agilent", "Keysight");
            }

            // The YType string decides how values are decoded. For example, YType
            // "System.Numerics.Complex" leads to decoding Min, Max and each bin range from nested
            // maps. YType "System.Double" goes to the else branch and casts each value directly.
            if (typeof(System.Numerics.Complex).FullName.CompareTo(yType) == 0)
            {
                ArgMap cmap = (ArgMap)args["Min"];
                System.Numerics.Complex c = cmap.ToComplex();
                // The value is boxed to object before the cast to Y because C# cannot convert
                // Complex straight to a type parameter. The unboxing succeeds only when Y is
                // Complex; for any other Y it throws InvalidCastException.
                object o = c;
                _Min = (Y)o;
                cmap = (ArgMap)args["Max"];
                c = cmap.ToComplex();
                o = c;
                _Max = (Y)o;

                if (args.ContainsKey("BinRanges"))
                {
                    List<Y> lstBinRange = new List<Y>();
                    ArgList arglist = (ArgList)args["BinRanges"];
                    for (int i = 0; i < arglist.Count; i++)
                    {
                        ArgMap cmap1 = (ArgMap)arglist[i];
                        c = cmap1.ToComplex();
                        o = c;
                        lstBinRange.Add((Y)o);
                    }

                    _binRange = lstBinRange.ToArray();
                }
            }
            else
            {
                // A direct cast, so the stored object must already be exactly Y. For instance, a
                // boxed int read as Y=double throws.
                _Min = (Y)args["Min"];
                _Max = (Y)args["Max"];

                if (args.ContainsKey("BinRanges"))
                {
                    List<Y> lstBinRange = new List<Y>();
                    ArgList arglist = (ArgList)args["BinRanges"];
                    for (int i = 0; i < arglist.Count; i++)
                    {
                        lstBinRange.Add((Y)arglist[i]);
                    }

                    _binRange = lstBinRange.ToArray();
                }
            }
        }

        public string TraceId
        {
            get { return _TraceId; }
            set { _TraceId = value; }
        }

        public Y Min
        {
            get { return _Min; }
            set { _Min = value; }
        }

        public Y Max
        {
            get { return _Max; }
            set { _Max = value; }
        } 

        public Y[] BinRanges
        {
            get { return _binRange; }
            set { _binRange = value; }
        }

        public int[] BinSize
        {
            get { return _binSize; }
            set { _binSize = value; }
        }

        public ArgMap ToArgArray()
        {
            ArgMap args = new ArgMap();
            args.Add("TraceId", this.TraceId);

            if (BinSize != null)
            {
                ArgList binSize = new ArgList();
                foreach (int i in BinSize)
                {
                    binSize.Add(i);
                }

                args.Add("BinSize", binSize);
            }

            Type vComplexType = typeof(System.Numerics.Complex);

            // The runtime name of Y is written here and tells the reading constructor which branch
            // to take. For Y=Complex this is "System.Numerics.Complex".
            args.Add("YType", typeof(Y).FullName);

            // Chooses the encoding from the compile-time type Y, not from the values. This matches
            // the branch the constructor picks from YType.
            if (typeof(Y) == vComplexType)
            {
                object o = _Min;
                System.Numerics.Complex c = (System.Numerics.Complex)o;
                // Each complex value becomes a nested ArgMap through Complex.ToArgArray, the
                // counterpart of ArgMap.ToComplex in the constructor.
                args.Add("Min", c.ToArgArray());

                o = _Max;
                c = (System.Numerics.Complex)o;

                args.Add("Max", c.ToArgArray());

                if (BinRanges != null)
                {
                    ArgList binRanges = new ArgList();
                    foreach (Y p in BinRanges)
                    {
                        o = p;
                        c = (System.Numerics.Complex)o;
                        binRanges.Add(c.ToArgArray());
                    }

                    args.Add("BinRanges", binRanges);
                }
            }
            else
            {
                args.Add("Min", _Min);
                args.Add("Max", _Max);

                if (BinRanges != null)
                {
                    ArgList binRanges = new ArgList();
                    foreach (Y p in BinRanges)
                    {
                        binRanges.Add(p);
                    }

                    args.Add("BinRanges", binRanges);
                }
            }

            return args;
        }
    }
}
