/*
 * Three WPF validation rules check input bound to optional double values, and each returns a
 * translated error message on failure. IsNullableDoubleRule rejects text that does not parse as a
 * number and values of unexpected types. IsNotNaNDoubleRule rejects NaN and
 * IsNotNegativeDoubleRule rejects values below zero; both accept null, empty text, unparseable
 * text and unknown types. All three treat null and the empty string as valid, so an empty field
 * stands for no value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Globalization;
using DentalConfig;


namespace DentalProcessorControls
{
	public class IsNullableDoubleRule : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// broken by design?
			// https://social.msdn.microsoft.com/Forums/vstudio/en-US/55d604ba-0005-4268-93db-889fd9ba9e4b/validationrule-is-never-served-value-when-value-is-null?forum=wpf

			if (value == null)
				return ValidationResult.ValidResult;
			// A boxed Nullable<double> arrives as either null or a boxed double.
			if (value.GetType() == typeof(double))
				return ValidationResult.ValidResult;
			else if (value.GetType() == typeof(string))
			{
				var s = value as string;
				if (string.IsNullOrEmpty(s))
					return ValidationResult.ValidResult;
				double d;
				// This overload parses with the current culture's number format and the default
				// Float-plus-thousands styles, not with the cultureInfo argument. Under en-US,
				// "1,000" therefore passes as 1000, while "abc" fails with NotANumber.
				if (double.TryParse(s, out d))
					return ValidationResult.ValidResult;
				else
					return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.NotANumber"]);
			}
			else
				return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.InvalidType"]);
		}
	}


	public class IsNotNaNDoubleRule : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// broken by design?
			// https://social.msdn.microsoft.com/Forums/vstudio/en-US/55d604ba-0005-4268-93db-889fd9ba9e4b/validationrule-is-never-served-value-when-value-is-null?forum=wpf

			if (value == null)
				return ValidationResult.ValidResult;
			else if (value.GetType() == typeof(double))
			{
				if (double.IsNaN((double)value))
					return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.NotANumber"]);
				else
					return ValidationResult.ValidResult;
			}
			else if (value.GetType() == typeof(Nullable<double>))
			{
				// GetValueOrDefault yields 0 for an empty value, which is not NaN, so an empty
				// value passes.
				if (double.IsNaN((value as Nullable<double>).GetValueOrDefault()))
					return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.NotANumber"]);
				else
					return ValidationResult.ValidResult;
			}
			else if (value.GetType() == typeof(string))
			{
				var s = value as string;
				if (string.IsNullOrEmpty(s))
					return ValidationResult.ValidResult;
				double d;
				// Text fails only if it parses to NaN, for example "NaN" under a culture whose NaN
				// symbol is "NaN". Text that does not parse is accepted by this rule.
				if (double.TryParse(s, out d))
				{
					if (double.IsNaN(d))
						return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.NotANumber"]);
					else
						return ValidationResult.ValidResult;
				}
				else
					return ValidationResult.ValidResult;
			}
			else
				return ValidationResult.ValidResult;
		}
	}


	public class IsNotNegativeDoubleRule : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// broken by design?
			// https://social.msdn.microsoft.com/Forums/vstudio/en-US/55d604ba-0005-4268-93db-889fd9ba9e4b/validationrule-is-never-served-value-when-value-is-null?forum=wpf

			if (value == null)
				return ValidationResult.ValidResult;
			else if (value.GetType() == typeof(double))
			{
				// Negative zero compares equal to 0, so -0 passes. NaN fails every comparison, so
				// it passes here as well.
				if ((double)value < 0)
					return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.IsNegative"]);
				else
					return ValidationResult.ValidResult;
			}
			else if (value.GetType() == typeof(Nullable<double>))
			{
				// An empty value reads as 0 and passes.
				if ((value as Nullable<double>).GetValueOrDefault() < 0)
					return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.IsNegative"]);
				else
					return ValidationResult.ValidResult;
			}
			else if (value.GetType() == typeof(string))
			{
				var s = value as string;
				if (string.IsNullOrEmpty(s))
					return ValidationResult.ValidResult;
				double d;
				if (double.TryParse(s, out d))
				{
					// For example, "-0.5" fails with IsNegative and "0" passes. Text that does not
					// parse is accepted by this rule.
					if (d < 0)
						return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.IsNegative"]);
					else
						return ValidationResult.ValidResult;
				}
				else
					return ValidationResult.ValidResult;
			}
			else
				return ValidationResult.ValidResult;
		}
	}
}
