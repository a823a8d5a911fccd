/*
 * A validator whose result is decided by handlers of its own Validating event. EvaluateIsValid
 * creates arguments with Valid set to false and the target control, raises the event, and returns
 * whatever Valid holds afterwards. With no handler attached the control is always invalid. With
 * several handlers, the last one to assign Valid decides. The argument class is mutable so
 * handlers can both read the control and write the verdict.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TelveVo.Validation
{
    [ComVisible(false)]
    [DefaultEvent("Validating")]
    [DesignerCategory("Code")]
    [ToolboxBitmap(typeof(TelveVo.Validation.CustomValidator), "CustomValidator.ico")]
    public class CustomValidator : BaseValidator
    {
        public delegate void ValidatingEventHandler(object sender, ValidatingCancelEventArgs e);

        #region ValidatingCancelEventArgs
        /// <summary>
        /// Handlers read ControlToValidate and write Valid; the validator reads Valid back after
        /// the event returns.
        /// </summary>
        public class ValidatingCancelEventArgs
        {
            private bool _valid;
            private Control _controlToValidate;

            public ValidatingCancelEventArgs(bool valid, Control controlToValidate)
            {
                _valid = valid;
                _controlToValidate = controlToValidate;
            }

            public bool Valid
            {
                get
                {
                    return _valid;
                }
                set
                {
                    _valid = value;
                }
            }

            public Control ControlToValidate
            {
                get
                {
                    return _controlToValidate;
                }
                set
                {
                    _controlToValidate = value;
                }
            }
        }
        #endregion

        [
        Category("Action"),
        Description("Occurs when the CustomValidator validates the value of the ControlToValidate property.")
        ]
        public event ValidatingEventHandler Validating;

        public void OnValidating(ValidatingCancelEventArgs e)
        {
            // Raising with no subscribers is skipped, leaving the arguments untouched.
            if (Validating != null)
                Validating(this, e);
        }

        protected override bool EvaluateIsValid()
        {
            // Starts as invalid, so a handler must set Valid to true to pass the control.
            ValidatingCancelEventArgs e = new ValidatingCancelEventArgs(false, ControlToValidate);
            OnValidating(e);
            return e.Valid;
        }
    }
}
