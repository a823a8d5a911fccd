/*
 * Validates one control against a list of child validators, passing when all pass and otherwise
 * failing with the first failing child's message; an empty list always passes.
 */
#region Using directives

using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace TelveVo.Validation
{
    /// <summary>
    /// Combines the results of all the specified validators.
    /// for validation.
    /// </summary>
	[ComVisible(false), DesignerCategory("Code")]
    public class ComboValidator : BaseValidator
    {
        private List<BaseValidator> validators = new List<BaseValidator>();

        public void AddValidator(BaseValidator validator)
        {
            validators.Add(validator);
        }

        protected override bool EvaluateIsValid()
        {
            bool valid = true;
            foreach (BaseValidator validator in validators)
            {
                // Each child borrows this validator's ControlToValidate only for its own check and
                // is cleared afterwards; the loop stops at the first failure, so the order of
                // AddValidator calls decides which ErrorMessage is reported.
                validator.ControlToValidate = ControlToValidate;
                validator.Validate();
                validator.ControlToValidate = null;
                if (!validator.IsValid)
                {
                    valid = false;
                    ErrorMessage = validator.ErrorMessage;
                    break;
                }
            }
            return valid;
        }
    }
}
