/*
 * Valid when the control's trimmed text differs from the trimmed InitialValue, with a null
 * InitialValue read as an empty string. The control therefore fails until the user changes it from
 * that starting text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TelveVo.Validation
{
    [ComVisible(false)]
    [DesignerCategory("Code")]
    [ToolboxBitmap(typeof(TelveVo.Validation.RequiredFieldValidator), "RequiredFieldValidator.ico")]
    public class RequiredFieldValidator : BaseValidator
    {
        private string _initialValue;

        [DefaultValue(null), Category("Behaviour"),
        Description("Sets or returns the base value for the validator. The default value is null.")]
        public string InitialValue
        {
            get
            {
                return _initialValue;
            }
            set
            {
                _initialValue = value;
            }
        }

        protected override bool EvaluateIsValid()
        {
            string controlToValidateValue = ControlToValidate.Text.Trim();
            string initialValue;
            if (_initialValue == null)
                initialValue = "";
            else
                initialValue = _initialValue.Trim();

            // With InitialValue "Select", text " Select " trims to the same value and is invalid.
            // With no InitialValue, blank text is invalid.
            return (controlToValidateValue != initialValue);
        }
    }
}
