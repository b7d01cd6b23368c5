/*
 * Checks that the event argument types flatten into ArgMap entries with the expected keys and
 * values. It also checks that AlphaNumericComparer orders strings by comparing digit runs as
 * numbers and other runs as text. Theory rows cover each value type a setting change may carry and
 * the comparer's edge cases.
 */
using System;
using System.Linq;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.InternalCommon.TypeSystem;
using Keysight.BenchVue.InternalCommon.TypeSystem.Utilities;
using Keysight.CommunicationsFabric.Protocol;
using Xunit;

namespace Tests.InternalCommonTypeSystem
{
    public class EventArgAndComparerTests
    {
        [Theory]
        [InlineData(2.5)]
        [InlineData(7)]
        [InlineData((short)3)]
        [InlineData(9L)]
        [InlineData((ushort)4)]
        [InlineData(5u)]
        [InlineData(6ul)]
        [InlineData(true)]
        [InlineData("on")]
        [InlineData(enumAppStatus.eTriggerRaised)]
        public void SettingChangeEventFillsMap(object value)
        {
            // Arguments go block type, block name, setting name, then value; the map echoes them
            // under BlockType, BlockName and SettingName, with the status stored as an int.
            ArgMap map = new SettingChangeEvent((ChannelID)2, "Function", "Volt", "Range", value).ToArgMap();
            Assert.Equal(new object[] { (int)enumAppStatus.eSettingChanged, "Range", "Volt", "Function", 2 },
                new[] { map["enumAppStatus"], map["SettingName"], map["BlockName"], map["BlockType"], map["ChannelID"] });
            // Enum values are expected back as their int, every other value unchanged.
            Assert.Equal(value is Enum ? (int)value : value, map["NewValue"]);
            // Without a ChannelID argument the map reports channel 0.
            Assert.Equal(0, new SettingChangeEvent("F", "B", "S", value).ToArgMap()["ChannelID"]);
        }

        [Fact]
        public void AppEventAndNotificationFillMaps()
        {
            // A default AppEventArg carries eMemUploadPaused; the eNone case below shows an
            // explicit status is not replaced by that default.
            Assert.Equal((int)enumAppStatus.eMemUploadPaused, new AppEventArg().ToArgMap()["enumAppStatus"]);
            Assert.Equal((int)enumAppStatus.eHWAborted, new AppEventArg(enumAppStatus.eHWAborted, DateTime.Today).ToArgMap()["enumAppStatus"]);
            NotificationStatusArg note = new NotificationStatusArg("Done", false);
            Assert.Equal(Tuple.Create("Done", (object)(int)enumAppStatus.eNotification), Tuple.Create(note.StrNotification, note.ToArgMap()["enumAppStatus"]));
            // 15:07:09 plus 1,234,000 ticks (0.1234 s) is expected as 3:07:09.1234, a 12-hour
            // clock with no AM/PM, followed by two spaces and the text.
            Assert.Equal("3:07:09.1234  Done", new NotificationStatusArg("Done", new DateTime(2020, 1, 2, 15, 7, 9).AddTicks(1234000).ToBinary()).StrNotification);
            // The expected values are a double and an int, so a float and a byte are expected to
            // come back widened.
            Assert.Equal(1.5, new SettingChangeEvent("F", "B", "S", 1.5f).ToArgMap()["NewValue"]);
            Assert.Equal(200, new SettingChangeEvent("F", "B", "S", (byte)200).ToArgMap()["NewValue"]);
            Assert.NotEqual((int)enumAppStatus.eMemUploadPaused, new AppEventArg(enumAppStatus.eNone).ToArgMap()["enumAppStatus"]);
        }

        [Fact]
        public void SortsNamesWithNumbersByValue()
        {
            // T2 sorts before T10 because 2 < 10 as numbers, and all T names sort before U1.
            Assert.Equal(new[] { "T1", "T2", "T10", "U1" }, new[] { "U1", "T10", "T2", "T1" }.OrderBy(s => s, new AlphaNumericComparer()));
        }

        /// <summary>
        /// Rows: 2 &lt; 10 inside a later run; x7 precedes x007 though the values are equal; a
        /// prefix sorts first; a 14-digit run beyond int range still compares by value; null sorts
        /// before any string.
        /// </summary>
        [Theory]
        [InlineData("a1b2", "a1b10", -1)]
        [InlineData("x7", "x007", -1)]
        [InlineData("2", "10", -1)]
        [InlineData("abd", "abc", 1)]
        [InlineData("ab", "ab1", -1)]
        [InlineData("f20261214093000", "f20261214093001", -1)]
        [InlineData(null, "a", -1)]
        [InlineData("a", null, 1)]
        [InlineData("a10", "a10", 0)]
        public void ComparesRunByRun(string lhs, string rhs, int sign)
        {
            // Only the sign of Compare is checked, not its magnitude.
            Assert.Equal(sign, Math.Sign(new AlphaNumericComparer().Compare(lhs, rhs)));
        }
    }
}
