using System.Runtime.InteropServices;

namespace TelveVo.Validation {
    /// <summary>
    /// This class describes a comparison operator.
    /// </summary>
    [ComVisible(false)]
    public enum ValidationCompareOperator {
        /// <summary>
        /// DataTypeCheck only checks the type; the others compare against a value.
        /// </summary>
        DataTypeCheck = 0,
        Equal,
        GreaterThan,
        GreaterThanEqual,
        LessThan,
        LessThanEqual,
        NotEqual
    }
}
