/*
 * Abstract component that checks one control and reports failure through a single ErrorProvider
 * shared by every validator. At run time, setting ControlToValidate hooks the control's Validating
 * event, so leaving the control revalidates it. Validate asks the subclass's EvaluateIsValid,
 * stores the result in IsValid, and sets or clears the error text. FormIsValid finds validators by
 * reflection over a form's non-public instance fields.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;

namespace TelveVo.Validation
{
	[DesignerCategory("Code")]
	public abstract class BaseValidator: Component
	{
		/// <summary>
		/// Shared by all validators, so the icon set by whichever validator last failed is the one
		/// every visible error shows.
		/// </summary>
		static private ErrorProvider _errorProvider = new ErrorProvider( );
		private string				 _errorMessage  = "";
		/// <summary>
		/// Each validator starts with the shared provider's icon.
		/// </summary>
		private Icon				 _icon			= _errorProvider.Icon;
		private Control              _controlToValidate;
		private bool				 _isValid;

		protected BaseValidator( )
		{}

		/// <summary>
		/// Validates a from by evaluating all included BaseValidators.
		/// </summary>
		/// <param name="form">Form To Validate</param>
		/// <returns>True, if entire form is valid.</returns>
		public static  bool FormIsValid( ContainerControl form )
		{
			bool formIsValid = true;
			Type  baseValidatorType = typeof( BaseValidator );
			Type  type = form.GetType( );
			// Only validators held in non-public instance fields of the form's type are found;
			// ones kept in locals or public fields are not.
			FieldInfo[ ] fields = type.GetFields( BindingFlags.NonPublic | BindingFlags.Instance ); 
			foreach ( FieldInfo fieldInformation in fields )
			{
				if ( baseValidatorType.IsInstanceOfType( fieldInformation.GetValue( form ) ) )
				{
					BaseValidator baseValidator = fieldInformation.GetValue( form ) as BaseValidator;
					if ( baseValidator != null )
					{
						baseValidator.Validate( );
						if ( baseValidator.IsValid == false )
						{
							formIsValid = false;
							// Stops at the first invalid validator, so validators after it are
							// neither run nor have their error marks refreshed.
							break;
						}
					}
				}
			}
			return formIsValid;

		}

		protected abstract bool EvaluateIsValid( );

		[Description("Gets or sets the text for the error message."),DefaultValue(""),Category("Appearance")]
		public string ErrorMessage
		{
			get
			{
				return _errorMessage;
			}
			set
			{
				_errorMessage = value;
			}
		}

		[Category("Appearance"),Description("Gets or sets the Icon to display ErrorMessage.")]
		public Icon Icon
		{
			get
			{
				return _icon;
			}
			set
			{
				_icon = value;
			}
		}

		[
		Category("Behaviour"),
		DefaultValue(null),
		TypeConverter( typeof( ValidatableControlConverter ) ),
		Description("Gets or sets the input control to validate.")
		]
		public Control ControlToValidate
		{
			get
			{
				return _controlToValidate;
			}
			set
			{
				// In the designer no handler is attached, so validation runs only at run time.
				_controlToValidate = value;
				// Subscribe to ControlToValidate's Validating event.
				if (_controlToValidate != null && this.DesignMode == false)
					_controlToValidate.Validating += new CancelEventHandler(ControlToValidate_Validating);
			}
		}

		[
		Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
		]
		public bool IsValid
		{
			get
			{
				return _isValid;
			}
			set
			{
				_isValid = value;
			}
		}

		/// <summary>
		/// Validates related control and displays potential error in a tooltip.
		/// </summary>
		public void Validate( )
		{
			// Because this check comes first, subclasses can read ControlToValidate in
			// EvaluateIsValid without a null test; with no control, the result is simply valid.
			if ( ControlToValidate != null )
			{
				// Revalidate		
				_isValid = EvaluateIsValid( );
				// Display message if invalid, remove if otherwise.
				string errorMessage = "";
				if ( _isValid == false )
				{
					errorMessage   = _errorMessage;
					_errorProvider.Icon = _icon;
				}
				// An empty message clears any error mark previously shown on the control.
				_errorProvider.SetError( _controlToValidate, errorMessage );
			}
			else
			{
				// Cannot validate control, controltoValidate property wasn't set.
				_isValid = true;
			}
		}

		/// <summary>
		/// e.Cancel is never set, so focus may leave a control even when it is invalid.
		/// </summary>
		private void ControlToValidate_Validating( object sender, CancelEventArgs e )
		{
			// Force validation
			Validate( );
		}
	}
}
