using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ToolControlSystem;

namespace ToolControlGUI.Shared
{
	/// <summary>
	/// An IDataErrorInfo implementation that also contains a public GetValidationErrors() method
	/// for manual validation triggered from the ViewModel.
	/// </summary>
	public abstract class AbstractDataErrorInfoProvider : Common.NotifyPropertyChangedBase, IDataErrorInfo
	{

		#region virtual members

		/// <summary>
		/// Do the validation for the property and return the error or null
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns>the error or null</returns>
		protected virtual ValidationError ValidateProperty(string propertyName)
		{
			return null;
		}

		#endregion

		#region Check for ValidationErrors

		/// <summary>
		/// Gets whether there are validation errors in the dictionary of validation errors.
		/// </summary>
		/// <returns></returns>
		public bool HasValidationErrors()
		{
			// Reflects only properties that WPF or callers have already queried through the
			// indexer; unqueried properties are not validated.
			return mValidationErrors.Any();
		}

		/// <summary>
		/// Returns a list of validation errors from the provider.
		/// </summary>
		/// <returns></returns>
		public List<ValidationError> GetValidationErrors()
		{
			return mValidationErrors.Values.ToList();
		}

		/// <summary>
		/// Clear current validation errors.
		/// </summary>
		protected void ClearValidationErrors()
		{
			mValidationErrors.Clear();
		}

		#endregion

		#region IDataErrorInfo Errors

		/// <summary>
		/// Implementation for the IDataErrorInfo interface
		/// Returns all the errors as a string
		/// </summary>
		public string Error
		{
			get
			{
				// Joins each error's ToString with newlines; an empty dictionary gives an empty
				// string.
				return string.Join("\n", mValidationErrors.Values);
			}
		}

		/// <summary>
		/// Returns an indexed property
		/// </summary>
		/// <param name="columnName">the name of the property to validate</param>
		public string this[string columnName]
		{
			get
			{
				// Each lookup revalidates and keeps the dictionary in step: a new error is added
				// or replaces the old one, and a passing property has its entry removed.
				ValidationError error = ValidateProperty(columnName);
				if (error != null)
				{
					if (!mValidationErrors.ContainsKey(columnName))
						mValidationErrors.Add(columnName, error);
					else
						mValidationErrors[columnName] = error;
				}
				else if (mValidationErrors.ContainsKey(columnName))
				{
					mValidationErrors.Remove(columnName);
				}
				return error?.ToDisplayString();
			}
		}

		#endregion

		#region member data
		/// <summary>
		/// The list of errors in the validation process
		/// </summary>
		Dictionary<string, ValidationError> mValidationErrors = new Dictionary<string, ValidationError>();
		#endregion
	}
}
