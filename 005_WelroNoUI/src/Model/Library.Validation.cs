/*
 * Gives a library entry its constructors, equality, INI-style text form and IDataErrorInfo
 * validation. The indexer and IsValid both go through GetValidationError. It sends only names
 * listed in ValidatedProperties to a per-property check, which returns a resource message or null.
 * Path is checked against the file system on every call, so validity can change without the object
 * changing. CheckFields is a separate, narrower test of name and directory.
 */
using WelroNo.Utils;
using System;
using System.ComponentModel;
using System.IO;

namespace WelroNo.UI.Model
{
    public partial class Library : IDataErrorInfo
    {
        public string AppName {get;set;}
        public string Extension {get;set;}
        public Library(string name, string appName, string path, string extension, string status, string layer, string colour)
        {
            this.Name = name;
            AppName = appName;
            Path = path;
            Extension = extension;
            Status = status;
            Layer = layer;
            Colour = colour;
        }
        /// <summary>
        /// Copies the same seven properties the main constructor sets, so later edits to the copy
        /// leave the source entry unchanged.
        /// </summary>
        public Library(Library lib)
        {
            this.Name = lib.Name;
            AppName = lib.AppName;
            Path = lib.Path;
            Extension = lib.Extension;
            Status = lib.Status;
            Layer = lib.Layer;
            Colour = lib.Colour;
        }

        public override bool Equals(object obj)
        {
            if(obj==null || this.GetType() != obj.GetType())
            { 
                return false;
            }
            Library lib = (Library)obj;
            // Either a matching path or a matching name makes two entries equal. An entry with the
            // same name in a different folder therefore counts as equal.
            return (this.Path == lib.Path || this.Name == lib.Name);
        }
        public override int GetHashCode()
        {
            // Equality matches on either Path or Name, so only a constant hash agrees with Equals.
            return 0;
        }

        /// <summary>
        /// Fails when Name is null or empty, or when the Path directory does not exist. Unlike
        /// ValidateName, a name made only of spaces passes here.
        /// </summary>
        public bool CheckFields()
        {
            bool result = true;
            var directory=new DirectoryInfo(Path);
            if (Name == null || Name.Length < 1)
            {
                result = false;
                return result;
            }
            else if (!directory.Exists)
            {
                result = false;
                return result;
            }

            return result;
        }

        public override string ToString()
        {
            var lines = string.Empty;
            // Produces one INI section: a bracketed header of the libName key text plus the name,
            // then one line per field of an INIFields key prefix followed by its value.
            lines += "[" + INIFields.libName + this.Name + "]" + Environment.NewLine;
            lines += INIFields.appName + this.AppName + Environment.NewLine;
            lines += INIFields.workDirPath + this.Path+Environment.NewLine;
            // Writes the fixed pattern *.DWG whatever the Extension property holds.
            lines += INIFields.extension + "*.DWG"+ Environment.NewLine;
            lines += INIFields.status + this.Status+Environment.NewLine;
            lines += INIFields.layerName + this.Layer+ Environment.NewLine;
            lines += INIFields.colour + this.Colour+ Environment.NewLine;
            return lines;

        }

        public string Error
        {
            // Returning null reports no object-level error; every message comes per property
            // through the indexer.
            get { return null; }
        }

        /// <summary>
        /// These strings must match the case labels in GetValidationError exactly. A name listed
        /// here without a case label yields null.
        /// </summary>
        private static readonly string[] ValidatedProperties =
        {
            "Path",
            "Name",
            "Layer",
            "Colour",
        };
 
        public string this[string propertyName]
        {
            get { return GetValidationError(propertyName); }
        }

        public bool IsValid
        {
            get
            {
                // Stops at the first property with an error. Every read re-runs all checks,
                // including the directory lookup for Path.
                foreach (var property in ValidatedProperties)
                    if (GetValidationError(property) != null)
                        return false;

                return true;
            }
        }


        string GetValidationError(string propertyName)
        {
            // Names outside the list, such as AppName or Status, yield null, which bindings treat
            // as no error.
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0)
                return null;

            string error = null;

            switch (propertyName)
            {
                case "Path":
                    error = ValidatePath();
                    break;

                case "Name":
                    error = ValidateName();
                    break;

                case "Layer":
                    error = ValidateLayer();
                    break;
                case "Colour":
                    error = ValidateColour();
                    break;
            }

            return error;
        }
        private string ValidatePath()
        {
            // Testing for a missing value first keeps blank or empty paths away from the
            // DirectoryInfo lookup.
            if (IsStringMissing(Path))
            {
                return Resources.Library_Path_is_missing;
            }
            else if (!IsValidPathAddress(Path))
            {
                return Resources.Library_Path_is_not_exist;
            }

            return null;
        }

        private string ValidateName()
        {
            if (IsStringMissing(Name))
            {
                return Resources.Library_name_is_missing;
            }
            
            return null;
        }

        private string ValidateLayer()
        {
            // The missing check must come first because IsValidLayerName reads value[0], which
            // would throw on an empty string. Both failures return the same resource message.
            if (IsStringMissing(Layer))
            {
                return Resources.Layer_name_is_missing;
            }
            else if (!IsValidLayerName(Layer))
            {
                return Resources.Layer_name_is_missing;
            }

            return null;
        }

        private string ValidateColour()
        {
            return null;
        }

        static bool IsStringMissing(string value)
        {
            // A value made only of whitespace, such as "   ", counts as missing.
            return
                string.IsNullOrEmpty(value) ||
                value.Trim() == string.Empty;
        }
        static bool IsValidPathAddress(string value)
        {
            var di = new DirectoryInfo(value);
            if (di.Exists)
                return true;
            return false;
        }

        static bool IsValidLayerName(string value)
        {
            char[] list = {'<', '>', '/', '\\', '"', ':', ';', '?', '*', '|', ',', '=', '`'};
            // A leading space fails, as in " Walls". Trailing spaces and other leading whitespace,
            // such as a tab, are not rejected by this test.
            if (value[0] == ' ')
            {
                return false;
            }
            else if (IsStringContainsCharArr(value, list))
            {
                return false;    
            }

            return true;
        }

        static bool IsStringContainsCharArr(string str, char[] arr)
        {
            // Returns true at the first character of arr found anywhere in str. For example, "A=B"
            // matches '=' and stops the scan.
            foreach (char e in arr)
            {
                if (str.Contains(e))
                {
                    return true;
                }

            }
            return false;
        }
    }
}
