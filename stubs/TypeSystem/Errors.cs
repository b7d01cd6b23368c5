// Stand-in for the suite's common type system errors and plain types (not part of this repository).
using System;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public enum BenchVueErrorCode
    {
        Success = 0,
    }

    public class BenchVueException : Exception
    {
        public BenchVueException(int errorCode) : this(errorCode, "Error " + errorCode)
        {
        }

        public BenchVueException(string message) : this(message, null)
        {
        }

        public BenchVueException(string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = -1;
        }

        public BenchVueException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public BenchVueException(int errorCode, string message, string details)
            : this(errorCode, string.IsNullOrEmpty(details) ? message : message + ": " + details)
        {
        }

        public int ErrorCode { get; private set; }
    }

    public enum ChannelID
    {
        Default = 0,
    }

    public class ScalarParameter<T>
    {
        public ScalarParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public T Value { get; set; }
    }

    /// <summary>The label a user interface shows for a member.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class GUITextAttribute : Attribute
    {
        public GUITextAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class ExportTraceGroup
    {
    }
}
