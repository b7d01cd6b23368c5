// Stand-in for the suite's common type system data classes (not part of this repository): trace
// data, requests, points, annotations, measurements and indexed values, each convertible to and
// from an ArgMap for the message bus.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class DataUtilities
    {
        private static readonly DataUtilities _Instance = new DataUtilities();

        public static DataUtilities Instance { get { return _Instance; } }

        public ArgList ConvertToArgList<T>(IEnumerable<T> values)
        {
            ArgList list = new ArgList();
            foreach (T v in values)
                list.Add(v);
            return list;
        }

        public List<T> ConvertArgListToGenericList<T>(ArgList list)
        {
            return list.Cast<T>().ToList();
        }
    }

    public static class ComplexArgMapExtensions
    {
        public static ArgMap ToArgArray(this Complex c)
        {
            return new ArgMap { { "Real", c.Real }, { "Imaginary", c.Imaginary } };
        }

        public static Complex ToComplex(this ArgMap map)
        {
            return new Complex(Convert.ToDouble(map["Real"]), Convert.ToDouble(map["Imaginary"]));
        }
    }

    public class TraceInfo
    {
        public TraceInfo(string traceId)
        {
            TraceId = traceId;
        }

        public TraceInfo(ArgMap args) : this((string)args["TraceId"])
        {
        }

        public string TraceId { get; set; }

        public ArgMap ToArgArray()
        {
            return new ArgMap { { "TraceId", TraceId } };
        }
    }

    public class DataTrace<X, Y>
    {
        public DataTrace(X[] xData, Y[] yData)
        {
            XData = xData;
            YData = yData;
        }

        public DataTrace(ArgMap args) : this((X[])args["XData"], (Y[])args["YData"])
        {
        }

        public X[] XData { get; set; }
        public Y[] YData { get; set; }

        public ArgMap ToArgArray()
        {
            return new ArgMap { { "XData", XData }, { "YData", YData } };
        }
    }

    public class TraceDataRequestParam<X, Y>
    {
        public TraceDataRequestParam()
        {
        }

        public TraceDataRequestParam(ArgMap args)
        {
            XStart = (X)args["XStart"];
            XSpan = (X)args["XSpan"];
        }

        public X XStart { get; set; }
        public X XSpan { get; set; }

        public ArgMap ToArgArray()
        {
            return new ArgMap { { "XStart", XStart }, { "XSpan", XSpan } };
        }
    }

    public class TracePoint<X, Y>
    {
        public TracePoint(X x, Y y)
        {
            XValue = x;
            YValue = y;
        }

        public TracePoint(ArgMap args) : this((X)args["X"], (Y)args["Y"])
        {
        }

        public X XValue { get; set; }
        public Y YValue { get; set; }

        public ArgMap ToArgArray()
        {
            return new ArgMap { { "X", XValue }, { "Y", YValue } };
        }
    }

    public class TraceAnnotation<X>
    {
        public TraceAnnotation(X position, string text)
        {
            Position = position;
            Text = text;
        }

        public TraceAnnotation(ArgMap args) : this((X)args["Position"], (string)args["Text"])
        {
        }

        public X Position { get; set; }
        public string Text { get; set; }

        public ArgMap ToArgArray()
        {
            return new ArgMap { { "Position", Position }, { "Text", Text } };
        }
    }

    /// <summary>Measurement values by measurement name.</summary>
    public class TraceMeasurements : Dictionary<string, double>
    {
        public TraceMeasurements()
        {
        }

        public TraceMeasurements(ArgMap args)
        {
            foreach (var kv in args)
                Add(kv.Key, Convert.ToDouble(kv.Value));
        }

        public ArgMap ToArgArray()
        {
            ArgMap args = new ArgMap();
            foreach (var kv in this)
                args.Add(kv.Key, kv.Value);
            return args;
        }
    }

    /// <summary>
    /// A value with its sample index. Arithmetic works on both parts (a scalar applies to both);
    /// ordering is by Indexer, then by Value.
    /// </summary>
    public class IndexedDouble
    {
        public IndexedDouble(int indexer, double value)
        {
            Indexer = indexer;
            Value = value;
        }

        public IndexedDouble(ArgMap args) : this(Convert.ToInt32(args["Indexer"]), Convert.ToDouble(args["Value"]))
        {
        }

        public int Indexer { get; set; }
        public double Value { get; set; }

        public ArgMap ToArgArray()
        {
            return new ArgMap { { "Indexer", Indexer }, { "Value", Value } };
        }

        public static IndexedDouble operator +(IndexedDouble a, IndexedDouble b) { return new IndexedDouble(a.Indexer + b.Indexer, a.Value + b.Value); }
        public static IndexedDouble operator -(IndexedDouble a, IndexedDouble b) { return new IndexedDouble(a.Indexer - b.Indexer, a.Value - b.Value); }
        public static IndexedDouble operator *(IndexedDouble a, IndexedDouble b) { return new IndexedDouble(a.Indexer * b.Indexer, a.Value * b.Value); }
        public static IndexedDouble operator /(IndexedDouble a, IndexedDouble b) { return new IndexedDouble(a.Indexer / b.Indexer, a.Value / b.Value); }
        public static IndexedDouble operator +(IndexedDouble a, long b) { return new IndexedDouble((int)(a.Indexer + b), a.Value + b); }
        public static IndexedDouble operator *(IndexedDouble a, long b) { return new IndexedDouble((int)(a.Indexer * b), a.Value * b); }
        public static IndexedDouble operator /(IndexedDouble a, long b) { return new IndexedDouble((int)(a.Indexer / b), a.Value / b); }
        public static bool operator <(IndexedDouble a, IndexedDouble b) { return Compare(a, b) < 0; }
        public static bool operator >(IndexedDouble a, IndexedDouble b) { return Compare(a, b) > 0; }
        public static bool operator <=(IndexedDouble a, IndexedDouble b) { return Compare(a, b) <= 0; }
        public static bool operator >=(IndexedDouble a, IndexedDouble b) { return Compare(a, b) >= 0; }
        public static bool operator ==(IndexedDouble a, IndexedDouble b) { return Equals(a, b); }
        public static bool operator !=(IndexedDouble a, IndexedDouble b) { return !Equals(a, b); }

        private static int Compare(IndexedDouble a, IndexedDouble b)
        {
            return a.Indexer != b.Indexer ? a.Indexer.CompareTo(b.Indexer) : a.Value.CompareTo(b.Value);
        }

        public override bool Equals(object obj)
        {
            IndexedDouble o = obj as IndexedDouble;
            return (object)o != null && o.Indexer == Indexer && o.Value == Value;
        }

        public override int GetHashCode()
        {
            return Indexer ^ Value.GetHashCode();
        }
    }

    /// <summary>IndexedDouble's counterpart with a long value.</summary>
    public class IndexedLong
    {
        public IndexedLong(int indexer, long value)
        {
            Indexer = indexer;
            Value = value;
        }

        public IndexedLong(ArgMap args) : this(Convert.ToInt32(args["Indexer"]), Convert.ToInt64(args["Value"]))
        {
        }

        public int Indexer { get; set; }
        public long Value { get; set; }

        public ArgMap ToArgArray()
        {
            return new ArgMap { { "Indexer", Indexer }, { "Value", Value } };
        }

        public static IndexedLong operator +(IndexedLong a, IndexedLong b) { return new IndexedLong(a.Indexer + b.Indexer, a.Value + b.Value); }
        public static IndexedLong operator -(IndexedLong a, IndexedLong b) { return new IndexedLong(a.Indexer - b.Indexer, a.Value - b.Value); }
        public static IndexedLong operator *(IndexedLong a, IndexedLong b) { return new IndexedLong(a.Indexer * b.Indexer, a.Value * b.Value); }
        public static IndexedLong operator /(IndexedLong a, IndexedLong b) { return new IndexedLong(a.Indexer / b.Indexer, a.Value / b.Value); }
        public static IndexedLong operator +(IndexedLong a, long b) { return new IndexedLong((int)(a.Indexer + b), a.Value + b); }
        public static IndexedLong operator *(IndexedLong a, long b) { return new IndexedLong((int)(a.Indexer * b), a.Value * b); }
        public static IndexedLong operator /(IndexedLong a, long b) { return new IndexedLong((int)(a.Indexer / b), a.Value / b); }
        public static bool operator <(IndexedLong a, IndexedLong b) { return Compare(a, b) < 0; }
        public static bool operator >(IndexedLong a, IndexedLong b) { return Compare(a, b) > 0; }
        public static bool operator <=(IndexedLong a, IndexedLong b) { return Compare(a, b) <= 0; }
        public static bool operator >=(IndexedLong a, IndexedLong b) { return Compare(a, b) >= 0; }
        public static bool operator ==(IndexedLong a, IndexedLong b) { return Equals(a, b); }
        public static bool operator !=(IndexedLong a, IndexedLong b) { return !Equals(a, b); }

        private static int Compare(IndexedLong a, IndexedLong b)
        {
            return a.Indexer != b.Indexer ? a.Indexer.CompareTo(b.Indexer) : a.Value.CompareTo(b.Value);
        }

        public override bool Equals(object obj)
        {
            IndexedLong o = obj as IndexedLong;
            return (object)o != null && o.Indexer == Indexer && o.Value == Value;
        }

        public override int GetHashCode()
        {
            return Indexer ^ Value.GetHashCode();
        }
    }
}
