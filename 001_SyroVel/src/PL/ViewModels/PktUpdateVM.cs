/*
 * Drives a dialog that refreshes local Pkt sub-assembly data from a server and shows its progress.
 * The constructor loads saved settings, or gets defaults from the C3D service and writes them, and
 * these supply the base URL. UpdatePktData downloads a JSON list of remote files into the given
 * directory and keeps only entries with plain file names. It then deletes local .dll files that
 * are no longer listed, and downloads and extracts each entry that is missing or older than its
 * remote timestamp, copying the contents into the resources/App_Data tree. Finally it rebuilds the
 * attributes section of the ATC file from the extracted xml files, and always ends at 100% with
 * the button reading "Close".
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.Pkt;
using SyroVel.PL.ViewModels;
using SyroVel.PL.Views;
using SyroVel.PL.Views.Pkt;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Xml;
using Exception = System.Exception;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// Dialog view model that exposes window sizing, title, progress state and one command, and
    /// runs the whole update through UpdatePktData.
    /// </summary>
    public class PktUpdateVM : BaseDialogVM, ICommandInfo
    {
        private const string CMD_NAME = "Update Pkt Data";
        private const string SETTINGS_FILE_NAME = "PktSettings.data";
        private const string SUB_ASSEMBLY = "SUB_ASSEMBLY"; 
        private const string TOOL_PALETTES = "ToolPalettes"; 
        private const string PALETTES = "Palettes"; 
        private const string RESOURCES = "resources";
        private const string APP_DATA = "App_Data";
        private const string IMAGES = "Images";
        private const string METAS_FILE = "sub_assembly_metas.json";
        private const string ERROR = "Error while updating Pkt data: ";
        private const string TOOLS = "Tools";
        private const string TOOL = "Tool";

        /// <summary>
        /// Resolved from the application service locator when the object is built, and used only to
        /// read and write the settings file.
        /// </summary>
        private readonly SyroVel.Services.IDataIOService _dataIOService = App.GetService<SyroVel.Services.IDataIOService>();

        private string _title = $"{SD.APP_NAME} Pkt Updater";
        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Shown in the dialog title by GetDialogTitle; new(2024, 1, 1) formats as "2024.1.1".
        /// </summary>
        private Version _version = new(2024, 1, 1);
        public Version Version
        {
            get => _version;
            set
            {
                SetProperty(ref _version, value);
                OnPropertyChanged(nameof(Version));
            }
        }


        private double _height = 150d;
        public double Height
        {
            get => _height;
            set
            {
                SetProperty(ref _height, value);
                OnPropertyChanged(nameof(Height));
            }
        }

        private double _width = 800d;
        public double Width
        {
            get => _width;
            set
            {
                SetProperty(ref _width, value);
                OnPropertyChanged(nameof(Width));
            }
        }

        private double _minHeight = 150d;
        public double MinHeight
        {
            get => _minHeight;
            set
            {
                SetProperty(ref _minHeight, value);
                OnPropertyChanged(nameof(MinHeight));
            }
        }

        private double _minWidth = 800d;
        public double MinWidth
        {
            get => _minWidth;
            set
            {
                SetProperty(ref _minWidth, value);
                OnPropertyChanged(nameof(MinWidth));
            }
        }
        


        /// <summary>
        /// Holds BaseURL and RemoteFiles; LoadSettings replaces the whole object, and UpdatePktData
        /// refills RemoteFiles on each run.
        /// </summary>
        private PktUpdateM _modelData;
        public PktUpdateM Settings
        {
            get => _modelData;
            set
            {
                SetProperty(ref _modelData, value);
                OnPropertyChanged(nameof(Settings));
            }
        }

        private int _currentProgress;
        /// <summary>
        /// The current progress to display in percent
        /// </summary>
        public int CurrentProgress
        {
            get => _currentProgress;
            set
            {
                SetProperty(ref _currentProgress, value);
                OnPropertyChanged(nameof(CurrentProgress));
            }
        }

        private string _progressText;
        /// <summary>
        /// The progress text to display next to the progress bar
        /// </summary>
        public string ProgressText
        {
            get => _progressText;
            set
            {
                SetProperty(ref _progressText, value);
                OnPropertyChanged(nameof(ProgressText));
            }
        }

        private string _cancelConent;
        /// <summary>
        /// The content on the button, that will start or cancel progress
        /// </summary>
        public string CancelConent
        {
            get => _cancelConent;
            set
            {
                SetProperty(ref _cancelConent, value);
                OnPropertyChanged(nameof(CancelConent));
            }
        }

        /// <summary>
        /// Full path of PktSettings.data under AppPath.AppDataC3DILDir, set once in the
        /// constructor.
        /// </summary>
        private readonly string SettingsFilePath;

        public PktUpdateVM()
        {
            // CanProceedCancel returns true, so the button is always enabled; only its label
            // changes, and pressing it always closes the view.
            CancelCmd = new RelayCommand<object>(ProceedCancel, CanProceedCancel);

            // The path must be set before LoadSettings, which reads and writes this file.
            SettingsFilePath = Path.Combine(AppPath.AppDataC3DILDir, SETTINGS_FILE_NAME) ?? "";
            LoadSettings();
            // Initial state before any update: 0%, "0%" and a "Cancel" label.
            CurrentProgress = 0;
            ProgressText = $"{CurrentProgress}%";
            CancelConent = "Cancel";
        }

        private RelayCommand<object> _cancelCmd;
        public RelayCommand<object> CancelCmd
        {
            get => _cancelCmd;
            set => _cancelCmd = value;
        }

        /// <summary>
        /// Closes the host view
        /// </summary>
        /// <param name="w"></param>
        private void ProceedCancel(object w)
        {
            // Only closes the view; nothing in this method interacts with a running UpdatePktData.
            HostView.Close();
        }

        /// <summary>
        /// Check if the command can execute
        /// </summary>
        /// <param name="w"></param>
        private bool CanProceedCancel(object w)
        {
            return true;
        }

        public override string GetDialogTitle()
        {
            // With Title "<app> Pkt Updater" and the default Version this yields "<app> Pkt
            // Updater 2024.1.1".
            return $"{this.Title} {this.Version}";
        }

        /// <summary>
        /// Loads the settings, if settings file does not exist, loads the default settings
        /// </summary>
        private void LoadSettings()
        {
            string pathToFile = SettingsFilePath;
            FileInfo settingsFile = new(pathToFile);
            bool exists = settingsFile.Exists;
            // If the file exists its contents win; any error while reading it propagates out of
            // the constructor.
            if (exists)
            {
                Settings = _dataIOService.Read<PL.Models.Pkt.PktUpdateM>(pathToFile); 
            }
            else
            {
                // Defaults are written right away, so the next dialog reads the file instead of
                // asking the C3D service again.
                Settings = _c3dSrv.GetPktData();
                _dataIOService.Write<PL.Models.Pkt.PktUpdateM>(Settings, pathToFile);
            }
        }

        /// <summary>
        /// Expects ValidatedPAth to be an existing writable directory and Settings.BaseURL to be
        /// set; every exception is caught and logged, and progress is set to finished in either
        /// case.
        /// </summary>
        public void UpdatePktData(DirectoryInfo ValidatedPAth)
        {
            using (WebClient c = new())
            {
                try
                {
                    string extractContentFile = "*.dll";
                    string assemblyFile = "*.xml";

                    int updatedFiles = 0;

                    //Download metas file
                    c.DownloadFile(Settings.BaseURL + SD.PKT_METAS_URL, Path.Combine(ValidatedPAth.FullName, METAS_FILE) ?? "");

                    Settings.RemoteFiles = new();

                    //If Newly added files to the server, recreate local directories
                    CreateLocalDirs();

                    using (StreamReader reader = File.OpenText(Path.Combine(ValidatedPAth.FullName, METAS_FILE) ?? ""))
                    {
                        //Parse the metas file
                        Settings.RemoteFiles = (from file in JsonConvert.DeserializeObject<IEnumerable<PktFileM>>(reader.ReadToEnd())
                                                where IsPlainFileName(file.Name)
                                                select (file.Name, file)).ToDictionary(t => t.Item1, t => t.Item2);
                    }

                    //Check if RemoteList contains any files that are not in local list, and vice versa, then delete the files that are not in RemoteList
                    EvaluateLocalFiles(ValidatedPAth);

                    //This iterataion downloads the sub-assemblies
                    foreach (KeyValuePair<string, PktFileM> kv in Settings.RemoteFiles)
                    {
                        // Freshness is judged against the copy under AppDataC3DILDir's
                        // SUB_ASSEMBLYS folder, not against the file downloaded into
                        // ValidatedPAth.
                        FileInfo localFile = new(Path.Combine(AppPath.AppDataC3DILDir, $"{SUB_ASSEMBLY}S", kv.Value.Name));
                        // Each archive gets a folder named after it without its extension, e.g.
                        // key "Lane.dll" extracts into ValidatedPAth/Lane.
                        string localDirectory = Path.Combine(ValidatedPAth.FullName, Path.GetFileNameWithoutExtension(kv.Key)) ?? "";
                        // Downloads when the local copy is missing or the remote time is strictly
                        // later; an equal or earlier remote time skips the download.
                        if (!localFile.Exists || DateTime.Compare(kv.Value.modified_date_time, localFile.LastWriteTime) > 0)
                        {
                            c.DownloadFile(kv.Value.url ?? "", Path.Combine(ValidatedPAth.FullName, kv.Key) ?? "");

                            // The two-argument ExtractToDirectory throws if a file it would write
                            // already exists, so the old folder is removed first.
                            if (Directory.Exists(localDirectory))
                            {
                                Directory.Delete(localDirectory, true);
                            }

                            ZipFile.ExtractToDirectory(Path.Combine(ValidatedPAth.FullName, kv.Key) ?? "", localDirectory);

                            updatedFiles++;
                        }

                        // Runs for every entry, downloaded or not, so the copies are refreshed on
                        // each run; if the extraction folder is missing, Directory.GetFiles throws
                        // and the remaining entries are skipped.
                        SaveFilesAndDirectories(ValidatedPAth, extractContentFile, assemblyFile, kv, localDirectory);
                    }

                    // Runs once, after all entries have been processed.
                    AddMissingAttributes();

                    return;
                }
                catch (Exception e)
                {
                    // Only the message is logged; entries after the failing one are not processed.
                    _logSrv.Err(ERROR + e.Message + "\n");
                    return;
                }
                finally
                {
                    // Because this is in finally, the dialog shows 100% and "Close" after both
                    // success and failure.
                    CurrentProgress = 100;
                    ProgressText = $"{CurrentProgress}%";
                    CancelConent = "Close";
                }
            }
        }



        /// <summary>
        /// "a.dll" passes, while "..", whitespace-only names and "sub/a.dll" (it contains a path
        /// separator) are rejected.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                && name != "."
                && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && string.Equals(Path.GetFileName(name), name, StringComparison.Ordinal);
        }

        //PktData
        private void AddMissingAttributes()
        {
            try
            {
                //Atc file
                string atcFilePath = _c3dSrv.GetAtcFile();
                //Get and return a list of attrNodes to append
                List<XmlNode> attrNodes = GetAttributeNodes();
                // Removal must come before SaveAttributes; the other order would wipe the nodes
                // just appended.
                RemoveOldAttributes(atcFilePath);//in case we update/change existing attributes in resources. we need to remove the attribute nodes and re-add them
                SaveAttributes(attrNodes, atcFilePath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                // Rethrown so that UpdatePktData's catch logs it and finishes the progress state.
                throw;
            }

            return;
        }

        private void RemoveOldAttributes(string AtcFile)
        {
            XmlDocument atcFile = new XmlDocument();
            atcFile.Load(AtcFile);
            XmlNodeList? atcAttrNodes = atcFile.GetElementsByTagName("attributes");
            // RemoveAll clears every child and attribute of the first attributes element; if the
            // file has none, the indexer yields null and this line throws.
            atcAttrNodes[0].RemoveAll();
            atcFile.Save(AtcFile);
        }

        private List<XmlNode> GetAttributeNodes()
        {
            

                // Collects one attribute node per extracted sub-assembly, for SaveAttributes to
                // append to the ATC file.
                List<XmlNode> nodes = new();

                //Get current sub-assemblies
                DirectoryInfo subAssemblyDir = new DirectoryInfo(Path.Combine(AppPath.AppDataC3DILDir, $"{SUB_ASSEMBLY}S"));
                string xmlFileName = "*.dll";
                string itemSetsXmlFileName = "*.xml";

                //Load each xml file, and load the [GetElementsByTagName("attributes")] into attrNodes
                foreach (string file in Directory.GetFiles(subAssemblyDir.FullName, xmlFileName))
                {
                    // A .dll with no folder of the same base name beside it is skipped.
                    DirectoryInfo subAssemblyDirInfo = new DirectoryInfo(Path.Combine(Path.Combine(AppPath.AppDataC3DILDir, $"{SUB_ASSEMBLY}S"), Path.GetFileNameWithoutExtension(file)));
                    if (subAssemblyDirInfo.Exists)
                    {
                        // Takes the first .xml in the folder; a folder with none makes this index
                        // throw.
                        string _itemSetsPath = Directory.GetFiles(subAssemblyDirInfo.FullName, itemSetsXmlFileName)[0];

                        XmlDocument xmlfile = new XmlDocument();
                        xmlfile.Load(_itemSetsPath);
                        XmlNode? attrNodes = xmlfile.GetElementsByTagName("attributes")[0];

                        // Only the first attribute child of the first attributes element is taken
                        // from each file.
                        nodes.Add(attrNodes.SelectNodes("attribute")[0]);
                    }
                }

                return nodes;
            
        }
        private void SaveAttributes(List<XmlNode> inXmlNodes, string AtcFile)
        {
            XmlDocument atcFile = new XmlDocument();

            atcFile.Load(AtcFile);

            XmlNode? outAttrNodes = atcFile.GetElementsByTagName("attributes")[0];

            foreach (XmlNode node in inXmlNodes)
            {
                // A deep import is needed because the nodes belong to other XmlDocument instances,
                // and AppendChild rejects nodes from a different document.
                XmlNode importNode = atcFile.ImportNode(node, true);
                outAttrNodes.AppendChild(importNode);
            }

            atcFile.Save(AtcFile);
        }

        /// <summary>
        /// Copies the first .dll of an extracted folder into C3D/ItemSets and C3D, its first .xml
        /// into C3D, and the downloaded archive into Images, overwriting existing files each time.
        /// </summary>
        private void SaveFilesAndDirectories(DirectoryInfo ValidatedPAth, string ContentPattern, string AssemblyPattern, KeyValuePair<string, PktFileM> kv, string LocalDirectory)
        {
            FileInfo removeFile;
            string dir;
            // When several files match the pattern, only the first returned by GetFiles is copied.
            if (Directory.GetFiles(LocalDirectory, ContentPattern).Any())
            {
                string downloadedFile = Directory.GetFiles(LocalDirectory, ContentPattern).FirstOrDefault();
                FileInfo file = new FileInfo(downloadedFile);

                string targetDirectory = Path.Combine(Path.Combine(Path.Combine(Path.Combine(PathUtils.AssemblyDirectory, RESOURCES), APP_DATA), "C3D"), "ItemSets");
                File.Copy(downloadedFile, Path.Combine(targetDirectory, file.Name), true);

                targetDirectory = Path.Combine(Path.Combine(Path.Combine(PathUtils.AssemblyDirectory, RESOURCES), APP_DATA), "C3D");
                File.Copy(downloadedFile, Path.Combine(targetDirectory, file.Name), true);

            }

            if (Directory.GetFiles(LocalDirectory, AssemblyPattern).Any())
            {
                string downloadedFile = Directory.GetFiles(LocalDirectory, AssemblyPattern).FirstOrDefault();
                FileInfo file = new FileInfo(downloadedFile);

                string targetDirectory = Path.Combine(Path.Combine(Path.Combine(PathUtils.AssemblyDirectory, RESOURCES), APP_DATA), "C3D");
                File.Copy(downloadedFile, Path.Combine(targetDirectory, file.Name), true);
            }

            // The archive named by kv.Key must still be in ValidatedPAth; if it is not, the copy
            // throws.
            removeFile = new FileInfo(Path.Combine(ValidatedPAth.FullName, kv.Key) ?? "");
            dir = Path.Combine(Path.Combine(Path.Combine(PathUtils.AssemblyDirectory, RESOURCES), APP_DATA), IMAGES);
            File.Copy(removeFile.FullName, Path.Combine(dir, removeFile.Name), true);
        }
        /// <summary>
        /// Looks only at top-level .dll files in ValidatedPAth and compares names with default
        /// ordinal, case-sensitive equality; e.g. a local "Old.dll" absent from RemoteFiles is
        /// deleted, while extracted subfolders and other files stay.
        /// </summary>
        private void EvaluateLocalFiles(DirectoryInfo ValidatedPAth)
        {
            //Check if RemoteFiles contains any files that are not in local lists, and vice versa.
            //Remove all files that are not in RemoteFiles (if any exists) 
            foreach (string file in Directory.GetFiles(ValidatedPAth.FullName, "*.dll").ToList())
            {
                bool exists = false;
                foreach (KeyValuePair<string, PktFileM> kv in Settings.RemoteFiles)
                {
                    if (string.Equals(kv.Key, Path.GetFileName(file)))
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    FileInfo rfile = new FileInfo(file);
                    rfile.Delete();
                }
            }
        }

        /// <summary>
        /// Each check is repeatable, so calling this on every update leaves existing folders and
        /// their contents untouched.
        /// </summary>
        private void CreateLocalDirs()
        {
            string folderName = Path.Combine(Path.Combine(PathUtils.AssemblyDirectory, RESOURCES), APP_DATA);
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }

            string libraryName = "C3D";
            string folder2Name = Path.Combine(Path.Combine(Path.Combine(PathUtils.AssemblyDirectory, RESOURCES), APP_DATA), libraryName);
            if (!Directory.Exists(folder2Name))
            {
                Directory.CreateDirectory(folder2Name);
            }

            string itemSetsName = "ItemSets";
            string itemSets = Path.Combine(Path.Combine(Path.Combine(Path.Combine(PathUtils.AssemblyDirectory, RESOURCES), APP_DATA), libraryName), itemSetsName);
            if (!Directory.Exists(itemSets))
            {
                Directory.CreateDirectory(itemSets);
            }

            string imgName = "Images";
            string imgFolder = Path.Combine(Path.Combine(Path.Combine(PathUtils.AssemblyDirectory, RESOURCES), APP_DATA), imgName);
            if (!Directory.Exists(imgFolder))
            {
                Directory.CreateDirectory(imgFolder);
            }
        }

        /// <summary>
        /// Saves the current Settings, including the RemoteFiles map from the latest update, to the
        /// same file that LoadSettings reads.
        /// </summary>
        public void WriteSettings()
        {
            _dataIOService.Write<PL.Models.Pkt.PktUpdateM>(Settings, SettingsFilePath);
        }
    }
}
