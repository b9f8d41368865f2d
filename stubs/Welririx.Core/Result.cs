// Stand-in for the application server that the CASS module plugs into: results, defaults and conversions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welririx.Core
{
    public enum ResultSeverity { Debug, INFORMATION, WARNING, Error, ERROR, Fatal, Critical }

    /// <summary>The outcome of a call: its worst severity and the messages of every part added to it.</summary>
    public class Result
    {
        public static readonly Result Success = new Result(0, ResultSeverity.INFORMATION, "Success");

        private readonly List<string> _messages = new List<string>();

        public Result(long code, ResultSeverity severity, string message, Exception exception = null)
            : this(null, code, severity, message, exception) { }

        public Result(long code, ResultSeverity severity, Exception exception)
            : this(null, code, severity, exception.Message, exception) { }

        public Result(object source, long code, ResultSeverity severity, string message, Exception exception = null)
        {
            Severity = severity;
            Exception = exception;
            _messages.Add(exception == null || message.Contains(exception.Message) ? message : message + " " + exception.Message);
        }

        public ResultSeverity Severity { get; private set; }
        public Exception Exception { get; private set; }
        public bool IsNoDataFound { get; init; }
        public bool IsSuccess => Severity < ResultSeverity.Error;
        public bool HasFailed => !IsSuccess;

        public void Assert()
        {
            if (HasFailed)
                throw new ResultException(this);
        }

        public static Result operator +(Result a, Result b)
        {
            if (b == null || ReferenceEquals(b, Success)) return a;
            if (a == null || ReferenceEquals(a, Success)) return b;
            Result sum = new Result(0, (ResultSeverity)Math.Max((int)a.Severity, (int)b.Severity), string.Empty)
            {
                IsNoDataFound = a.IsNoDataFound || b.IsNoDataFound,
                Exception = a.Exception ?? b.Exception
            };
            sum._messages.Clear();
            sum._messages.AddRange(a._messages.Concat(b._messages));
            return sum;
        }

        public override string ToString() => string.Join("; ", _messages);
    }

    public class ResultException : Exception
    {
        public ResultException(Result result) : base(result.ToString(), result.Exception)
        {
            Result = result;
        }

        public Result Result { get; }
    }

    public static class NullDefault
    {
        public const string StringDefault = "";
        public const int IntDefault = 0;
        public const bool BoolDefault = false;
        public static readonly DateTime DateTimeDefault = DateTime.MinValue;
    }

    public static class Converter
    {
        public static int CastToInt(object value) => Convert.ToInt32(value);

        public static string ResultToString(Result result) => result.ToString();
    }

    public static class StringExtensions
    {
        public static bool IsNullOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value);
    }
}
