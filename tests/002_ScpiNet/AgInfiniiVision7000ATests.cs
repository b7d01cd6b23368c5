/*
 * Checks that each AgInfiniiVision7000A constructor opens one ScpiSource, which the tests read
 * from the driver's non-public field _rh. The connect tests drive Disconnect, Reconnect, Connect
 * and Dispose and watch the source's connection count and state change. A constructor that takes
 * two delegates is checked to route the callback connection's Send and SendAndReceive calls to
 * those delegates.
 */
using System;
using System.Reflection;
using Agilent.CommandExpert.InstrumentAbstraction;
using Agilent.CommandExpert.InstrumentAbstraction.Scpi;
using Agilent.CommandExpert.Scpi;
using Agilent.CommandExpert.ScpiNet.AgInfiniiVision7000A_06_10_0001;
using Xunit;

namespace Tests.ScpiNet
{
    public class AgInfiniiVision7000ATests
    {
        /// <summary>
        /// The source keeps this VISA resource string unchanged as its Location.
        /// </summary>
        private const string Location = "TCPIP0::localhost::inst0::INSTR";

        /// <summary>
        /// The source is reached through the non-public instance field _rh. If that field is
        /// renamed or changes type, GetValue or the cast fails.
        /// </summary>
        private static ScpiSource SourceOf(AgInfiniiVision7000A driver)
        {
            return (ScpiSource)typeof(AgInfiniiVision7000A).GetField("_rh", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(driver);
        }

        [Theory]
        [InlineData(false, -1)]
        [InlineData(true, 2500)]
        public void OpensOnLocationAndDrivesOneSource(bool withTimeout, int timeout)
        {
            var driver = withTimeout ? new AgInfiniiVision7000A(Location, timeout) : new AgInfiniiVision7000A(Location);
            var source = SourceOf(driver);
            Assert.Equal(Location, source.Location);
            Assert.Equal(timeout, source.Timeout);
            Assert.True(source.IsConnected);
            // Connections counts opens: 1 after construction, 2 after Reconnect, and 3 after a
            // Disconnect followed by Connect.
            Assert.Equal(1, source.Connections);
            Assert.NotNull(driver.SCPI);
            Assert.NotNull(driver.Transport);
            driver.Disconnect();
            Assert.False(source.IsConnected);
            driver.Reconnect();
            Assert.Equal(2, source.Connections);
            driver.Disconnect();
            driver.Connect();
            Assert.True(source.IsConnected);
            Assert.Equal(3, source.Connections);
            ((IDisposable)driver).Dispose();
            Assert.True(source.IsDisposed);
        }

        [Fact]
        public void CallbacksReachCallersDelegates()
        {
            byte[] sent = null, reply = { 0x31, 0x0A };
            // The first delegate records the buffer that Send passes in. The second returns a
            // fixed reply and its length through its out parameters.
            var driver = new AgInfiniiVision7000A((int t, byte[] b, long n) => sent = b,
                (int t, byte[] b, long n, out byte[] r, out int len) => { r = reply; len = reply.Length; });
            var source = SourceOf(driver);
            Assert.True(source.IsConnected);
            var connection = (CallbackScpiConnection)((IScpiSource)source).CallbackConnection;
            byte[] command = { 0x2A, 0x52, 0x53, 0x54 }, read;
            int length;
            connection.Send(1000, command, command.Length);
            // Assert.Same shows the caller's own array reaches the delegate, not a copy.
            Assert.Same(command, sent);
            connection.SendAndReceive(1000, command, command.Length, out read, out length);
            Assert.Same(reply, read);
            // The length of 2 is the reply array's length, passed back through the delegate's out
            // parameter.
            Assert.Equal(2, length);
        }
    }
}
