/*
 * Checks that ServiceLogFile creates its log directory on construction, that WriteLogFile replaces
 * the file's contents while AppendLogFile adds a line, that exceptions are written with their
 * inner exceptions, and that a deleted log reads as null. A GUID in the file name keeps runs from
 * sharing a log.
 */
using System;
using System.IO;
using Agilent.CommandExpert.Common.Services;
using Xunit;

namespace Tests.Common
{
    public class ServiceLogFileTests
    {
        [Fact]
        public void LogIsWrittenAppendedReadClearedAndDeleted()
        {
            var log = new ServiceLogFile("test-" + Guid.NewGuid().ToString("N") + ".log");
            Assert.True(Directory.Exists(log.LogDirectory));
            try
            {
                log.WriteLogFile("one");
                log.WriteLogFile("two");
                log.AppendLogFile("three");
                // "one" is missing because the second WriteLogFile overwrote it, and the appended
                // line follows after a newline.
                Assert.Equal("two" + Environment.NewLine + "three", log.ReadContents());

                log.ClearLogFile();
                Assert.Equal("", log.ReadContents());

                // Each exception is written under a "Main Exception (type)" heading with its
                // message on the next line, and its inner exception under an "Inner Exception
                // (type)" heading.
                log.WriteLogFile(new InvalidOperationException("outer", new IOException("inner")));
                log.AppendLogFile(new ArgumentException("later"));
                string text = log.ReadContents();
                Assert.Contains("Main Exception (InvalidOperationException)" + Environment.NewLine + "outer", text);
                Assert.Contains("Inner Exception (IOException)" + Environment.NewLine + "inner", text);
                Assert.Contains("Main Exception (ArgumentException)", text);
            }
            finally
            {
                log.DeleteLogFile();
            }
            // Once the file is deleted, ReadContents gives null, not an empty string, and a later
            // append creates the file again.
            Assert.Null(log.ReadContents());
            log.AppendLogFile("first");
            Assert.Equal("first", log.ReadContents());
            log.DeleteLogFile();
        }
    }
}
