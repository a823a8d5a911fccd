using System;

namespace TelveVo.Licensor.Utility
{
    /// <summary>
    /// Result object for operations that may not always be completed: Yes, No, DontKnow
    /// </summary>
    public class RequestResult
    {
        /// <summary>
        /// Result type of a reqest result.
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// Members take values from 0 upward in this order; reordering changes the numbers cast
            /// to or from this type.
            /// </summary>
            Yes,
            What,
            DontKnow,
            NoWay,
            NotNow,
            NotAnymore,
            Argh
        }

        ResultType type;
        string result;

        /// <summary>
        /// Request result type set on this result object.
        /// </summary>
        public ResultType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Short string display of the request result.
        /// </summary>
        public string Result
        {
            get { return result; }
            set { result = value; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RequestResult()
        {
            // A default result is Argh with an empty string, not Yes.
            type = ResultType.Argh;
            result = "";
        }

        /// <summary>
        /// Constructor with a result type and a result string.
        /// </summary>
        /// <param name="type">Result type</param>
        /// <param name="result">Result string.</param>
        public RequestResult(ResultType type, string result)
        {
            this.type = type;
            // The string is stored as given, null included.
            this.result = result;
        }
    }
}
