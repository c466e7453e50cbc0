/*
 * A WPF validation rule that rejects text that is empty or only whitespace.
 */
using System.Windows.Controls;

namespace SyroVel.PL.Validators
{
    public class EmptyTextValidation : ValidationRule
    {
        private string errorText;
        private const string v = "Text filed should not be empty";

        public EmptyTextValidation() { }

        public string ErrorText { get => errorText; set => errorText = value; }


        /// <summary>
        /// Null fails. Any other value is turned into text with ToString and trimmed, so "   "
        /// fails. The error message is ErrorText when it is set and a built-in message otherwise.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string errorStr = string.Empty;
            if (value == null
                || value.ToString().Trim() == string.Empty)
            {
                if (string.IsNullOrEmpty(ErrorText))
                {
                    return new ValidationResult(false, "Text filed should not be empty");
                }
                else
                {
                    return new ValidationResult(false, ErrorText);
                }
            }
            else
            {
                return new ValidationResult(true, null);
            }
        }
    }
}
