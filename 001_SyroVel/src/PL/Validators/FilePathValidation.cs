/*
 * A WPF validation rule that accepts an empty path or the path of an existing file.
 */
using System.IO;
using System.Windows.Controls;

namespace SyroVel.PL.Validators
{
    public class FilePathValidation : ValidationRule
    {
        /// <summary>
        /// A null, empty or non-string value passes. The message is attached even when the result
        /// is valid.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            bool res = true;
            string path = value as string;
            if (!string.IsNullOrEmpty(path))
            {
                res = File.Exists(path);
            }
            return new ValidationResult(res, "Wrong filepath");
        }
    }
}
