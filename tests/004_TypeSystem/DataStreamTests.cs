/*
 * Exercises the trace data-streaming interop layer end to end. A fixed four-point trace service is
 * registered under an application name, and proxies built from the same application and trace
 * names read it back. TestTrace answers every query from two static arrays, so each expected value
 * in the tests can be worked out by hand. Synchronous calls return results or throw
 * BenchVueException. Asynchronous calls report through TraceDataAvailableEvent or
 * DataStreamErrorRaisedEvent, which the tests queue in BlockingCollections and wait on for up to
 * five seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.InternalCommon.TypeSystem;
using Xunit;

namespace Tests.InternalCommonTypeSystem
{
    /// <summary>
    /// Test double for a trace service whose points are (0,5), (1,7), (2,6) and (3,9); every
    /// override slices or summarizes those two arrays.
    /// </summary>
    class TestTrace : TraceDataStreamInteropService<double, double>
    {
        /// <summary>
        /// Parallel arrays where Ys[i] is the value at Xs[i]; the tests' expected numbers come from
        /// these, e.g. the overall mean 6.75 is 27 / 4.
        /// </summary>
        internal static readonly double[] Xs = { 0, 1, 2, 3 }, Ys = { 5, 7, 6, 9 };

        public TestTrace(string id) : base(new TraceInfo(id), Guid.NewGuid().ToString()) { }

        /// <summary>
        /// Returns the indices whose x lies in the half-open window [start, start + span). For
        /// start 1 and span 2 that is x 1 and 2, indices 1 and 2; a window past the data gives an
        /// empty array.
        /// </summary>
        static int[] Range(double start, double span)
        {
            // A negative span is rejected here, and this exact message is what the async error
            // test expects to receive through the proxy.
            if (span < 0) throw new ArgumentException("negative span");
            return Enumerable.Range(0, Xs.Length).Where(i => Xs[i] >= start && Xs[i] < start + span).ToArray();
        }

        /// <summary>
        /// Shared by all four range queries so they agree: XStart and XSpan select indices, and the
        /// x and y values at those indices form the returned trace.
        /// </summary>
        static DataTrace<double, double> Slice(TraceDataRequestParam<double, double> r)
        {
            int[] i = Range(r.XStart, r.XSpan);
            return new DataTrace<double, double>(i.Select(k => Xs[k]).ToArray(), i.Select(k => Ys[k]).ToArray());
        }

        public override long GetTraceLength => Xs.Length;
        public override DataTrace<double, double> GetTraceData(TraceDataRequestParam<double, double> r) => Slice(r);
        public override DataTrace<double, double> GetTraceDataInRange(TraceDataRequestParam<double, double> r) => Slice(r);
        public override double[] GetTraceYData(TraceDataRequestParam<double, double> r) => Slice(r).YData;
        public override double[] GetTraceXData(TraceDataRequestParam<double, double> r) => Slice(r).XData;
        public override DataTrace<double, double> GetTraceData() => new DataTrace<double, double>(Xs, Ys);

        /// <summary>
        /// Clamps the start to zero and the span to the points left after it, returning 0 while the
        /// start is inside the data and 1 otherwise. For (2, 5) this gives start 2 and span min(5,
        /// 2) = 2; for (10, 1) it gives start 10, span -6 and code 1.
        /// </summary>
        public override int GetValidTraceDataIndexRange(double xstart, double xspan, out double startIndex, out double span)
        {
            startIndex = Math.Max(xstart, 0);
            span = Math.Min(xspan, Xs.Length - startIndex);
            return startIndex < Xs.Length ? 0 : 1;
        }

        public override List<string> GetAvailableMeasurements() => new List<string> { "Max", "Mean" };

        /// <summary>
        /// Only Max and Mean are computed, over the y values Range selects; any other name throws.
        /// For (1, 2) the y values are 7 and 6, so Mean is 6.5.
        /// </summary>
        public override TraceMeasurements GetMeasurementsOnDataRange(double xstart, double xspan, List<string> names)
        {
            double[] y = Range(xstart, xspan).Select(k => Ys[k]).ToArray();
            TraceMeasurements m = new TraceMeasurements();
            foreach (string n in names)
                m.Add(n, n == "Max" ? y.Max() : n == "Mean" ? y.Average() : throw new ArgumentException("unknown " + n));
            return m;
        }

        /// <summary>
        /// The span equals the point count, so with start 0 the window [0, 4) covers every x.
        /// </summary>
        public override TraceMeasurements GetMeasurements(List<string> names) => GetMeasurementsOnDataRange(0, Xs.Length, names);
        public override TraceMeasurements GetMeasurements() => GetMeasurements(GetAvailableMeasurements());
        public override List<TraceAnnotation<double>> GetAnnotations() => new List<TraceAnnotation<double>> { new TraceAnnotation<double>(3, "peak") };

        /// <summary>
        /// Fixed statistics matching the arrays: minimum 5 at x 0, maximum 9 at x 3, four points.
        /// </summary>
        public override TraceStatistics<double, double> GetTraceStatistics() => new TraceStatistics<double, double>
        {
            TraceId = TraceId, Min = new TracePoint<double, double>(0, 5), Max = new TracePoint<double, double>(3, 9), Average = Ys.Average(), XStart = 0, XLast = 3, Length = 4,
        };
    }

    public class DataStreamTests
    {
        /// <summary>
        /// Registers one TestTrace under the given app and trace id, then returns a proxy addressed
        /// by the same two names.
        /// </summary>
        static TraceDataStreamSourceInteropProxy<double, double> Publish(string app, string trace)
        {
            new AppDataStreamSourceInteropService(app).RegisterTrace(trace, new TestTrace(trace));
            return new TraceDataStreamSourceInteropProxy<double, double>(app, trace);
        }

        [Fact]
        public void AppPublishesTracesToClient()
        {
            // T1 is registered and then removed, so only T10 and T2 should stay visible to the
            // client.
            AppDataStreamSourceInteropService app = new AppDataStreamSourceInteropService("AppJob1");
            foreach (string id in new[] { "T10", "T2", "T1" })
                app.RegisterTrace(id, new TestTrace(id));
            app.UnRegisterTrace("T1");
            AppDataStreamSourceInteropProxy client = new AppDataStreamSourceInteropProxy("AppJob1");
            // Building an app proxy for an app name nobody registered throws with this message.
            Assert.Equal("Application Data Streaming Source service is not available", Assert.ThrowsAny<Exception>(() => new AppDataStreamSourceInteropProxy("NoSuchApp")).Message);
            // The test expects this lookup to return null while the client proxy is attached, and
            // non-null once DisconnectSourceFromService has run.
            Assert.Null(new ApplicationInteropServiceProxy().GetInteropService(InteropsServiceType.OTraceDataStreams, "AppJob1"));
            // The expected order compares the digits as numbers, so T2 comes before T10, unlike
            // ordinal order where T10 comes first.
            Assert.Equal(new[] { "T2", "T10" }, client.GetTraceIds());
            Assert.Equal("T10", client.GetTraceInfo("T10").TraceId);
            Assert.Equal(-1, Assert.Throws<BenchVueException>(() => client.GetTraceInfo("T1")).ErrorCode);
            client.DisconnectSourceFromService();
            Assert.NotNull(new ApplicationInteropServiceProxy().GetInteropService(InteropsServiceType.OTraceDataStreams, "AppJob1"));
        }

        [Fact]
        public void TraceServiceAnswersTraceProxy()
        {
            var p = Publish("AppJob2", "V1");
            Assert.Equal("V1", p.GetTraceInfo.TraceId);
            Assert.Equal(4, p.GetTraceLength);

            // The handler may run off the test thread, so results are queued and each TryTake
            // waits up to 5000 ms.
            var got = new BlockingCollection<Tuple<TraceDataRequestParam<double, double>, DataTrace<double, double>>>();
            p.TraceDataAvailableEvent += (r, d) => got.Add(Tuple.Create(r, d));
            p.GetTraceDataAsyn();
            Assert.True(got.TryTake(out var whole, 5000));
            // The parameterless GetTraceDataAsyn reports a null request together with the whole
            // trace.
            Assert.Null(whole.Item1);
            Assert.Equal(TestTrace.Ys, whole.Item2.YData);
            // The window [1, 3) selects x 1 and 2, so y 7 and 6.
            var range = new TraceDataRequestParam<double, double> { XStart = 1, XSpan = 2 };
            p.GetTraceDataAsync(range);
            Assert.True(got.TryTake(out var part, 5000));
            Assert.Equal(Tuple.Create(1.0, 2.0), Tuple.Create(part.Item1.XStart, part.Item1.XSpan));
            Assert.Equal(new[] { 7.0, 6.0 }, part.Item2.YData);
            p.GetTraceDataInRangeAsync(range);
            Assert.True(got.TryTake(out part, 5000));
            Assert.Equal(new[] { 1.0, 2.0 }, part.Item2.XData);

            Assert.Equal(new[] { 7.0, 6.0 }, p.GetTraceYData(range));
            Assert.Equal(new[] { 1.0, 2.0 }, p.GetTraceXData(range));
            // The service clamps (2, 5) to start 2 and span 2.
            p.GetValidTraceDataIndexRange(2, 5, out double start, out double end);
            Assert.Equal(Tuple.Create(2.0, 2.0), Tuple.Create(start, end));
            Assert.Equal(new[] { "Max", "Mean" }, p.GetAvailableMeasurements());
            // Max over all four points is 9; Mean of 5, 7, 6, 9 is 6.75; over x 1 and 2 it is 6.5.
            Assert.Equal(9, p.GetMeasurements()["Max"]);
            Assert.Equal(6.75, p.GetMeasurements(new List<string> { "Mean" })["Mean"]);
            Assert.Equal(6.5, p.GetMeasurementsOnDataRange(1, 2, new List<string> { "Mean" })["Mean"]);
            Assert.Equal("peak", p.GetAnnotations("V1").Single().Text);
            Assert.Equal(9, p.GetTraceStatistics("V1").Max.YValue);
        }

        [Fact]
        public void TraceServiceErrorsReachProxy()
        {
            var p = Publish("AppJob2Errors", "E1");
            // A negative span makes Range throw inside the service.
            var bad = new TraceDataRequestParam<double, double> { XStart = 0, XSpan = -1 };
            // Synchronous calls surface the service's exception as a BenchVueException with error
            // code -1.
            Assert.Equal(-1, Assert.Throws<BenchVueException>(() => p.GetTraceYData(bad)).ErrorCode);
            Assert.Equal(-1, Assert.Throws<BenchVueException>(() => p.GetTraceXData(bad)).ErrorCode);
            // The unknown-name ArgumentException from GetMeasurementsOnDataRange is expected to
            // reach the proxy with the name in its message.
            Assert.Contains("Nope", Assert.Throws<BenchVueException>(() => p.GetMeasurementsOnDataRange(0, 1, new List<string> { "Nope" })).Message);
            // The service computes start 10, span -6 and code 1 here, yet the test expects the
            // proxy to yield 0 and 0.
            p.GetValidTraceDataIndexRange(10, 1, out double start, out double end);
            Assert.Equal(Tuple.Create(0.0, 0.0), Tuple.Create(start, end));

            var errors = new BlockingCollection<BenchVueException>();
            p.DataStreamErrorRaisedEvent += errors.Add;
            // The async call does not throw; the failure arrives on DataStreamErrorRaisedEvent
            // with the service's own message.
            p.GetTraceDataInRangeAsync(bad);
            Assert.True(errors.TryTake(out var e, 5000));
            Assert.Equal("negative span", e.Message);
            // Unlike the app proxy, a trace proxy for an unknown app is constructed without
            // throwing; the failure shows up as an error event only once data is requested.
            var lost = new TraceDataStreamSourceInteropProxy<double, double>("NoSuchApp", "E1");
            lost.DataStreamErrorRaisedEvent += errors.Add;
            lost.GetTraceDataAsyn();
            Assert.True(errors.TryTake(out e, 5000));
        }
    }
}
