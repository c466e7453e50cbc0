/*
 * Persisted template settings: the last update date, an auto-update flag, a file version string
 * and the known template files. IsNeedUpdate decides whether enough time has passed since the last
 * update. RemoveNoNeedFiles drops local entries that no longer appear in a remote list.
 */
using SyroVel.Core.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyroVel.PL.Models.Templates
{
    public class TemplatesSettingsM : BaseM
    {
        private string _file_version = string.Empty;
        private DateTime _lastUpdateDate;
        public DateTime LastUpdateDate
        {
            get { return _lastUpdateDate; }
            set { SetProperty(ref _lastUpdateDate, value); OnPropertyChanged(nameof(LastUpdateDate)); }
        }

        private bool _isUpdateAutomatically;
        public bool IsUpdateAutomatically
        {
            get { return _isUpdateAutomatically; }
            set { SetProperty(ref _isUpdateAutomatically, value); OnPropertyChanged(nameof(IsUpdateAutomatically)); }
        }

        public string file_version
        {
            get { return _file_version; }
            set { SetProperty(ref _file_version, value); OnPropertyChanged(nameof(file_version)); }
        }

        private ObservableCollection<TemplateFileM> _TemplateFilesCollectionM;
        public ObservableCollection<TemplateFileM> TemplateFilesCollectionM
        {
            get { return _TemplateFilesCollectionM; }
            set { SetProperty(ref _TemplateFilesCollectionM, value); OnPropertyChanged(nameof(TemplateFilesCollectionM)); }
        }

        /// <summary>
        /// TimeSpan.Days counts whole days only, so the check needs at least two full days. A gap
        /// of one day and 23 hours gives 1 and returns false. An unset LastUpdateDate
        /// (DateTime.MinValue) gives a very large count and returns true.
        /// </summary>
        public bool IsNeedUpdate()
        {
            return (DateTime.Now - LastUpdateDate).Days > 1;
        }

        /// <summary>
        /// Same case-insensitive first-match lookup as TemplateFilesCollectionM, but over
        /// TemplateFilesCollectionM; a null collection throws.
        /// </summary>
        public TemplateFileM GetTemplateFileByName(string fileName)
        {
            foreach (var template in TemplateFilesCollectionM)
            {
                if (template.name.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return template;
                }
            }
            return null;
        }

        /// <summary>
        /// The method works in two passes. First it collects the local entries whose name, ignoring
        /// case, is not in remoteList. Then it removes each collected entry from a list copy by
        /// name. Each Find removes one match, so two local duplicates that are both absent remotely
        /// are both removed. Remote entries that are missing locally are not added.
        /// </summary>
        public void RemoveNoNeedFiles(List<TemplateFileM> remoteList)
        {
            List<TemplateFileM> filesForRemoval = new List<TemplateFileM>();
            foreach (TemplateFileM item in this.TemplateFilesCollectionM)
            {
                if(remoteList.Find( x => x.name.Equals(item.name, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    filesForRemoval.Add(item);
                }
            }
            var output = this.TemplateFilesCollectionM.ToList();
            foreach(TemplateFileM fileM in filesForRemoval)
            {
                var result = output.Find(x => x.name.Equals(fileM.name, StringComparison.OrdinalIgnoreCase));
                if(result != null)
                {
                    output.Remove(result);
                }
            }

            // The collection is replaced with a new instance rather than edited in place, so
            // bindings see one property change instead of many item removals.
            this.TemplateFilesCollectionM = new ObservableCollection<TemplateFileM>(output);

        }

    }
}
