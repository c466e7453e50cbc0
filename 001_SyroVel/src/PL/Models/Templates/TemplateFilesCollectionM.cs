/*
 * Container for a template list with its file_version string. Lookup by name is case-insensitive.
 */
using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;
using System;

namespace SyroVel.PL.Models.Templates
{
    public class TemplateFilesCollectionM : BaseM
    {
        private string _file_version = string.Empty;
        public string file_version
        {
            get { return _file_version; }
            set { SetProperty(ref _file_version, value); OnPropertyChanged(nameof(file_version)); }
        }

        private ObservableCollection<TemplateFileM> _templates;
        public ObservableCollection<TemplateFileM> templates
        {
            get { return _templates; }
            set { SetProperty(ref _templates, value); OnPropertyChanged(nameof(templates)); }
        }

        /// <summary>
        /// Returns the first template whose name matches ignoring case, or null if none does. A
        /// null templates list or a template with a null name throws a NullReferenceException.
        /// </summary>
        public TemplateFileM GetTemplateFileByName(string fileName)
        {
            foreach (var template in _templates)
            {
                if (template.name.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return template;
                }
            }
            return null;
        }
    }
}
