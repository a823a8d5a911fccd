/*
 * Treats blank or whitespace-only text as valid and otherwise matches the trimmed text against the
 * trimmed pattern. Regex.IsMatch succeeds on a match anywhere in the text, so a pattern must be
 * anchored to check the whole value. The default empty pattern matches every string.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace TelveVo.Validation
{
    [ComVisible(false)]
    [DesignerCategory("Code")]
    [ToolboxBitmap(typeof(TelveVo.Validation.RegularExpressionValidator), "RegularExpressionValidator.ico")]
    public class RegularExpressionValidator : BaseValidator
    {
        private string _validationExpression = "";

        [
        DefaultValue(""),
        Category("Behaviour"),
        Description("Gets or sets the regular expression that determines the pattern used to validate a field.")
        ]
        public string ValidationExpression
        {
            get
            {
                return _validationExpression;
            }
            set
            {
                _validationExpression = value;
            }
        }

        protected override bool EvaluateIsValid()
        {
            // Don't validate empty values - use RequiredFieldValidator
            if (ControlToValidate.Text.Trim() == "")
                return true;

            string controlToValidateValue = ControlToValidate.Text.Trim();
            // For example, pattern \d accepts "a1" because the digit matches part of it, while
            // ^\d+$ rejects it.
            return Regex.IsMatch(controlToValidateValue, _validationExpression.Trim());
        }
    }
}
