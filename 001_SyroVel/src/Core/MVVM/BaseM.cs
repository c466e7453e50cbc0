/*
 * Base for models that report property changes and keep per-property validation messages for WPF's
 * INotifyDataErrorInfo. Validators add or remove a fixed message for a property, and the store
 * keeps at most one copy of each message. Every actual add or removal raises ErrorsChanged, so
 * bound controls query GetErrors again. HasErrors is true while any property still has a message.
 */
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace SyroVel.Core.MVVM
{
    public abstract class BaseM : ViewModelBase, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        public new event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises the base class notification first and then this class's own PropertyChanged
        /// event, which hides the inherited one; Notify raises only the latter.
        /// </summary>
        public new void OnPropertyChanged(string propertyName) {
            base.OnPropertyChanged(propertyName);
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected new virtual void Notify([CallerMemberName] string propertyName = "") {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Captures the dispatcher of the thread that constructs the model.
        /// </summary>
        protected Dispatcher dispatcher;

        protected const string ID_ERROR = "Value cannot be less than 5.";

        protected const string ID_WARNING = "Value should not be less than 10.";

        protected const string NAME_ERROR = "Value must not contain any spaces.";

        protected const string NAME_WARNING = "Value should be 5 characters or less.";

        protected const string STRING_REQUIRED_VALUE = "Value is required.";

        protected const string STEP_NOT_ZERO_VALUE = "Value should be positive not zero.";

        protected const string LAYER_NAME_LENGTH_ERROR = "Value cannot be less than 1 character.";

        public BaseM() {
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Calls are compiled only where the conditional symbol Debug is defined.
        /// </summary>
        [Conditional("Debug")]
        protected void ConfirmOnUIThread() {
        }

        [Conditional("Debug")]
        private void ConfirmOnUIThread(string propertyName) {
        }

        /// <summary>
        /// Checks if the a string is not NullOrEmpty
        /// </summary>
        /// <param name="propName">Class Data Property</param>
        /// <param name="val">Value of the Class Data Property</param>
        /// <returns>True if Valid, False if Invalid</returns>
        public bool IsValidRequestedString(string propName, string val) {
            // Both checks test for an empty string and use the same message, so the outcome equals
            // a single check. val must not be null, since the Length check reads it.
            bool isValid = true;
            if (val == string.Empty) {
                AddError(propName, STRING_REQUIRED_VALUE, true);
                isValid = false;
            } else {
                RemoveError(propName, STRING_REQUIRED_VALUE);
            }

            if (val.Length == 0) {
                AddError(propName, STRING_REQUIRED_VALUE, true);
                isValid = false;
            } else {
                RemoveError(propName, STRING_REQUIRED_VALUE);
            }

            return isValid;
        }

        /// <summary>
        /// Checks if the a string is not Length 0
        /// </summary>
        /// <param name="propName">Class Data Property</param>
        /// <param name="val">Value of the Class Data Property</param>
        /// <returns>True if Valid, False if Invalid</returns>
        public bool IsValidLayerName(string propName, string val) {
            bool isValid = true;
            if (val.Length == 0) {
                AddError(propName, LAYER_NAME_LENGTH_ERROR, true);
                isValid = false;
            } else {
                RemoveError(propName, LAYER_NAME_LENGTH_ERROR);
            }

            return isValid;
        }

        /// <summary>
        /// Only an exact 0.0 is flagged; any other value, negatives included, clears the message.
        /// </summary>
        public bool IsValidRoadStepDistance(string propName, double val) {
            bool isValid = true;
            if (val == 0.0) {
                AddError(propName, STEP_NOT_ZERO_VALUE, true);
                isValid = false;
            }
            else {
                RemoveError(propName, STEP_NOT_ZERO_VALUE);
            }

            return isValid;
        }

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        /// <summary>
        /// Errors (isWarning false) go to the front of the list so they are read first, and
        /// warnings go to the end. Adding a message already present changes nothing and raises no
        /// event. The validators here all pass true.
        /// </summary>
        public void AddError(string propertyName, string error, bool isWarning) {
            if (!errors.ContainsKey(propertyName)) {
                errors[propertyName] = [];
            }

            if (!errors[propertyName].Contains(error)) {
                if (isWarning) {
                    errors[propertyName].Add(error);
                } else {
                    errors[propertyName].Insert(0, error);
                }

                RaiseErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Drops the property's key once its last message goes, which keeps HasErrors equal to
        /// whether any key remains; removing an absent message raises nothing.
        /// </summary>
        public void RemoveError(string propertyName, string error) {
            if (errors.ContainsKey(propertyName) && errors[propertyName].Contains(error)) {
                errors[propertyName].Remove(error);
                if (errors[propertyName].Count == 0) {
                    errors.Remove(propertyName);
                }

                RaiseErrorsChanged(propertyName);
            }
        }

        public void RaiseErrorsChanged(string propertyName) {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the current errors
        /// </summary>
        /// <param name="propertyName">Class Property to Validate</param>
        /// <returns>List of Validation Errors</returns>
        public IEnumerable GetErrors(string propertyName) {
            // Returns the live list for the property, or null for an empty name or for a property
            // with no messages.
            if (!string.IsNullOrEmpty(propertyName) && errors.ContainsKey(propertyName)) {
                IEnumerable returnErrors = errors[propertyName];
                return returnErrors;
            }

            return null!;
        }

        /// <summary>
        /// Checks if HasErrors is true
        /// </summary>
        /// <returns></returns>
        [JsonIgnore]
        public bool HasErrors => errors.Count > 0;

        /// <summary>
        /// Maps a property name to its messages; a key exists only while its list is non-empty.
        /// </summary>
        protected Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();
    }
}
