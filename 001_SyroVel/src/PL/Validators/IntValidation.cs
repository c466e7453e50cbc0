/*
 * Four WPF validation rules for numeric text: integer, integer above zero, number, and number
 * above zero. Each takes the value as a string, so a non-string input becomes null and fails the
 * parse.
 */
using System.Windows.Controls;

namespace SyroVel.PL.Validators
{
    public class IntGreater0Validation : ValidationRule
    {
        /// <summary>
        /// Parsing is checked before range. For example, "abc" gives "Not int value", "0" gives
        /// "Should be more than 0", and "5" is valid.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            int intSimple = 0;
            bool res = int.TryParse(value as string, out intSimple);
            if (!res)
            {
                return new ValidationResult(res, "Not int value");
            }
            
            res = intSimple > 0;

            return new ValidationResult(res, "Should be more than 0");
        }
    }


    /// <summary>
    /// Checks only that the text parses as an int, so "-3" passes, while "2.5" and any value
    /// outside the int range fail.
    /// </summary>
    public class IntValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            int intSimple = 0;
            bool res = int.TryParse(value as string, out intSimple);
            return new ValidationResult(res, "Not int value");
        }
    }

    /// <summary>
    /// double.TryParse here uses the current thread culture, not the cultureInfo argument. For
    /// example, "-1.5" parses but fails the check above zero.
    /// </summary>
    public class NumberGreater0Validation : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            double intSimple = 0;
            bool res = double.TryParse(value as string, out intSimple);
            if (!res)
            {
                return new ValidationResult(res, "Not double value");
            }

            res = intSimple > 0;

            return new ValidationResult(res, "Should be more than 0");
        }
    }

    /// <summary>
    /// Checks only that the text parses as a double, with no range limit.
    /// </summary>
    public class NumberValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            double intSimple = 0;
            bool res = double.TryParse(value as string, out intSimple);
            return new ValidationResult(res, "Not double value");
        }
    }
}
