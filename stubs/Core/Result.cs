// Stand-in for the platform: the result of an operation, as the project's code reads it.
using System;

namespace Welririx.Core
{
    public enum ResultSeverity
    {
        Success = 0,
        Info = 1, Information = 1, SEVERITY_INFORMATION = 1,
        Warning = 2, SEVERITY_WARNING = 2,
        Error = 3, error = 3, SEVERITY_ERROR = 3,
        Severe = 4,
        Fatal = 5
    }

    public enum ResultType
    {
        UnexpectedError = 1
    }

    [Serializable]
    public partial class Result
    {
        public const int NO_DATA_FOUND = 100;

        public static Result Success { get { return new Result(0, ResultSeverity.Success, ""); } }
        public static readonly Result NoDataFound = new Result(NO_DATA_FOUND, ResultSeverity.Information, "No data found.");

        public Result(int code, ResultSeverity severity, string description) : this(null, code, severity, description, null) { }
        public Result(int code, ResultSeverity severity, string description, Exception exception) : this(null, code, severity, description, exception) { }
        public Result(object source, int code, ResultSeverity severity, string description) : this(source, code, severity, description, null) { }
        public Result(ResultType type, ResultSeverity severity, string description, Exception exception) : this(null, (int)type, severity, description, exception) { }
        public Result(object source, int code, ResultSeverity severity, string description, Exception exception)
        {
            Code = code;
            Severity = severity;
            Description = description ?? "";
            Exception = exception;
        }

        public int Code { get; set; }
        public ResultSeverity Severity { get; set; }
        public string Description { get; set; }
        public Exception Exception { get; set; }

        public bool IsSuccess { get { return Severity <= ResultSeverity.Information; } }
        public bool HasFailed { get { return !IsSuccess; } }
        public bool IsNoDataFound { get { return Code == NO_DATA_FOUND; } }

        /// <summary>Joins two results: the worse severity wins and the descriptions are kept in order.</summary>
        public static Result operator +(Result left, Result right)
        {
            if (left == null) return right;
            if (right == null) return left;
            if (left.Severity == ResultSeverity.Success && left.Description == "") return right;
            if (right.Severity == ResultSeverity.Success && right.Description == "") return left;
            Result worse = right.Severity > left.Severity ? right : left;
            string description = left.Description == right.Description ? left.Description
                : (left.Description + (left.Description != "" && right.Description != "" ? "\r\n" : "") + right.Description);
            return new Result(null, worse.Code, worse.Severity, description, worse.Exception ?? left.Exception ?? right.Exception);
        }

        public override string ToString()
        {
            string[] names = { "Success", "Information", "Warning", "Error", "Severe", "Fatal" };
            return Severity == ResultSeverity.Success && Description == "" ? "Success" : names[(int)Severity] + " " + Code + ": " + Description;
        }
    }

    public partial class ResultException : Exception
    {
        public ResultException(Result result) : base(result.Description) { Result = result; }
        public Result Result { get; }
    }
}
