using System;
using System.Runtime.InteropServices;

namespace TelveVo.Validation {
    /// <summary>
    /// The contents of the ValidateRecord objects DataType property must
    /// be one of these.
    /// </summary>
    [ComVisible(false)]
    public enum ValidationDataType {
        /// <summary>
        /// Declared order fixes the underlying values, so keep new members at the end.
        /// </summary>
        Currency,
        Date,
        Double,
        Integer,
        String
    }
}
