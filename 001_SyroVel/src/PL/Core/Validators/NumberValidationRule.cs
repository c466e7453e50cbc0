using System;
using System.Globalization;
using System.Windows.Controls;

namespace SyroVel.PL.Core.Validators
{
    /// <summary>The outcome of one validation, handed to the view: the exception's message is the
    /// rule's verdict.</summary>
    public class ValidationExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; }

        public ValidationExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }

    /// <summary>
    /// A number above zero. Each check raises OnValidationException: with the message
    /// "正しく入力しました" when the input is right, else with what is wrong.
    /// </summary>
    public class NumberValidationRule : ValidationRule
    {
        public const string MessageValid = "正しく入力しました";

        public event EventHandler<ValidationExceptionEventArgs>? OnValidationException;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string message = !double.TryParse(value as string, NumberStyles.Float, cultureInfo, out double number) ? "Not a number"
                : number <= 0 ? "Should be more than 0" : MessageValid;
            OnValidationException?.Invoke(this, new ValidationExceptionEventArgs(new Exception(message)));
            return message == MessageValid ? ValidationResult.ValidResult : new ValidationResult(false, message);
        }
    }
}
