/*
 * Updates local PKT archives for Civil 3D tool palettes from a remote index and republishes their
 * contents. ServiceExecute runs the steps in a fixed order: load or create the local status JSON
 * into the shared static PktInformationM, prepend the plugin palette folder to AutoCAD's tool
 * palette search path, download and unpack archives, rewrite the table styles in the ATC file, and
 * finally show the tool palettes. The download step replaces PktInformationM.RemoteFiles with the
 * remote index, and every later helper reads that shared dictionary. The AutoCAD command entry
 * point, Execute, only shows a message box and then closes the update view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

using SyroVel.C3DData.Commands.ShowTP;
using SyroVel.PL.ViewModels;
using SyroVel.PL.Views;
using SyroVel.Services;
using SyroVel.Utils;

using Newtonsoft.Json;

using AutoCADCmd = Autodesk.AutoCAD.Runtime.CommandMethodAttribute;
using AutoCADInterop = Autodesk.AutoCAD.Interop;
using AutoCADSrv = Autodesk.AutoCAD.ApplicationServices.Application;
using AutoCADWindows = Autodesk.AutoCAD.Windows;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Run state lives in static fields, so ServiceExecute and its helpers share one
    /// PktInformationM and one progress dialog across instances. Instance members serve only the
    /// command entry point.
    /// </summary>
    public class PktCMD : IC3DCMD
    {
        // Ruta del archivo de estado de PKT
        private static readonly string PktStatusFile = Path.Combine(AppPath.AppDataC3DILDir, "versiones.json") ?? "";

        // Archivos PKT por defecto
        private static List<string> DefaultPkt = ["ISR-LaneWlayers.pkt", "ISR-LaneWlayers_001.pkt", "ISR-LaneWlayers_002.pkt"];

        // Clase para la información del PKT remoto
        private static PL.Models.Pkt.PktUpdateM PktInformationM;
        /// <summary>
        /// Recreated at the start of each PktS_UpdatePktFiles run, which also closes it in its
        /// finally block.
        /// </summary>
        private static ServicePktUpdateDialog progressDialog = new();
        // Mensajes de actualización
        private const string _LOG_MSG = "LorriTo Civil3DIL PKT update, version: {0}";
        private const string _CMD_NAME = "ELLERIA_PKTUPDATE";
        private const string _MSG_ERR_PKT = "Error while comparing local PKT with remote data";
        private const string _MSG_OK_PKT = "The PKT update command was successfully completed";
        private const string _MSG_END_OF_CMD = "End of command: ";
        private const string _MSG_UPDATE_PKTS = "Are you sure you want to update PKT files?";
        private const string _MSG_NOT_AVAILABLE = "Temporary not available.";
        private const string _QST_PKT_UPDATE_HEADER = "Update PKT";
        /// <summary>
        /// Base address of the remote index; only the index file name is appended to it. Each
        /// archive is fetched from the url stored in its own index entry instead.
        /// </summary>
        private const string _REMOTE_INFO_URL = "https://downloads.example/apps/civil3dil/";
        private const string _JSON_FILE = "sub_assembly_metas.json";
        /// <summary>
        /// Glob that DeleteAllFilesExceptRTFiles and PktT_GetTableList use to find archives; it
        /// matches names such as ISR-LaneWlayers_001.pkt.
        /// </summary>
        private const string _TABLE_FILES_PATTERN = "ISR-*layers*.pkt";
        private const string _SUB_ASSEMBLY_FILE = "SUB_ASSEMBLY";
        private const string _RESOURCES_FOLDER_NAME = "ToolPalettes";
        private const string _TOOLS_FOLDER_NAME = "App_Data";
        private const string _PALETTES_FOLDER_NAME = "Palettes";
        private const string _IMAGES_FOLDER_NAME = "resources";
        private const string _IMAGES_FOLDER_NAME_2 = "Images";
        /// <summary>
        /// Archive member whose presence marks an extraction as good. It is also the file copied to
        /// the palette folders and between extracted folders.
        /// </summary>
        private const string _TABLE_STYLE_FILE = "ISR-LaneWlayers.pkt";
        private const string _TABLE_STYLE_FILE_1 = "ISR-LaneWlayers_001.pkt";
        private const string _TABLE_STYLE_FILE_2 = "ISR-LaneWlayers_002.pkt";
        private const string _MSG_UPDATE_IG_NOT_FOUND = "Client computer contains all the updated PKT files. No new files where added.";
        private const string _MSG_1 = "Tools";
        private const string _MSG_2 = "Tool";

        private const int _DIALOG_WINDOWS_MIN_HEIGHT = 150;
        private const int _DIALOG_WINDOWS_MIN_WIDTH = 800;
        // Definiciones para la ventana de diálogo
        private const int _DIALOG_WINDOWS_MIN_HEIGHT_BOX = 150;
        private const int _DIALOG_WINDOWS_MIN_WIDTH_BOX = 800;

        // Version del motor
        private Version _engineVersion;

        // ViewModel de la ventana informativa
        private PktUpdateVM _viewModel;

        public Version Version
        {
            get => _engineVersion;
            set => _engineVersion = value;
        }

        private readonly ILogService _logService = App.GetService<ILogService>();
        private readonly IPLSrv _pltServie = App.GetService<IPLSrv>();
        /// <summary>
        /// Read from the active document at construction, so an instance can only be created while
        /// a drawing is open.
        /// </summary>
        private readonly Editor _acDocEd = AutoCADSrv.DocumentManager.MdiActiveDocument.Editor;

        // Constructor clase
        public PktCMD()
        {
            _engineVersion = new Version(2024, 1, 1);
            // Preparación de la ventana informativa
            _viewModel = new PktUpdateVM
            {
                Height = _DIALOG_WINDOWS_MIN_HEIGHT,
                Width = _DIALOG_WINDOWS_MIN_WIDTH,
                MinHeight = _DIALOG_WINDOWS_MIN_HEIGHT,
                MinWidth = _DIALOG_WINDOWS_MIN_WIDTH
            };
        }


        /// <summary>
        /// Método principal del complemento de actualización del PKT de Civil3DIL
        /// </summary>
        [AutoCADCmd(_CMD_NAME)]
        public void Execute()
        {
            // The command body only informs the user; no PKT file is read or written on this path.
            try
            {
                MessageBox.Show(_MSG_NOT_AVAILABLE, _QST_PKT_UPDATE_HEADER, MessageBoxButton.OK);
            }
            catch (System.Exception ex)
            {
                // On failure the view model settings are persisted first, then the exception
                // message is logged after _MSG_ERR_PKT.
                if (_viewModel != null)
                {
                    _viewModel.WriteSettings();
                }
                _logService.Err(_MSG_ERR_PKT + ex.Message + "\n");
            }
            finally
            {
                // Runs whether or not the message box threw, so the update view is asked to close
                // on every exit.
                _pltServie.ClosePktUpdateAsync();
            }
        }
        /// <summary>
        /// Order matters: the configuration load must run first because PktS_UpdatePktFiles writes
        /// into PktInformationM, and the palette path is set before the palettes are shown at the
        /// end. An exception from any step stops the remaining ones.
        /// </summary>
        public static void ServiceExecute()
        {
            PktS_LoadPktUpdatesConfigurationFile();
            PktS_ToolPalattesUpdate();
            PktS_UpdatePktFiles();
            new ShowTPCMD().ExecuteShowTPCMD();
        }

        #region Funciones privadas    
        /// <summary>
        /// Reads versiones.json into PktInformationM when it exists. Otherwise it builds the
        /// default model from DefaultPkt and writes it as indented JSON, so the next run reads it
        /// back. The file must deserialize to an object, because a null result leaves
        /// PktInformationM null for the later update step.
        /// </summary>
        private static void PktS_LoadPktUpdatesConfigurationFile()
        {
            // Cargar o crear el archivo de configuración de PKT
            string localPktConfigJsonFile = PktStatusFile;
            var fileINfo = new FileInfo(localPktConfigJsonFile);
            if (fileINfo.Exists)
            {
                using StreamReader r = File.OpenText(localPktConfigJsonFile);
                var serializer = new Newtonsoft.Json.JsonSerializer();
                PktInformationM = (PL.Models.Pkt.PktUpdateM)serializer.Deserialize(r, typeof(PL.Models.Pkt.PktUpdateM));
            }
            else
            {
                PktInformationM = GetFakePktForSilentPkt();
                var options = Newtonsoft.Json.Formatting.Indented;
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(PktInformationM, options,
                new Newtonsoft.Json.JsonSerializerSettings
                {
                    ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore //  handle self referencing loops
                });
                // File.WriteAllText does not create folders, so AppDataC3DILDir must already exist
                // when this branch runs.
                File.WriteAllText(localPktConfigJsonFile, json);
            }
        }

        private static void PktS_ToolPalattesUpdate()
        {
            try
            {
                AutoCADInterop.AcadPreferences acadPreferences =
                (AutoCADInterop.AcadPreferences)AutoCADSrv.Preferences;
                // The check is a substring test on the whole semicolon-separated value, so the
                // folder is added at most once across runs. Example: with ToolPaletteDir C:\P and
                // a current value of C:\A, the new value is C:\P;C:\A, which puts the plugin
                // folder first.
                if (!acadPreferences.Files.ToolPalettePath.Contains(AppPath.ToolPaletteDir))
                {
                    string acadToolPallets = AppPath.ToolPaletteDir;
                    acadToolPallets += ";";
                    acadToolPallets += acadPreferences.Files.ToolPalettePath;
                    acadPreferences.Files.ToolPalettePath = acadToolPallets;
                }
            }
            catch (Exception ex) { throw new Exception($"Error while updating Palettes\n{ex}"); }
        }
        /// <summary>
        /// Downloads the remote index into SubAssemblyDir and keeps only plainly named entries. It
        /// then removes local archives that are not listed, and for each entry downloads and
        /// re-extracts the archive when the copy in App_Data is missing or older. Each downloaded
        /// archive's folder is recorded with its extraction result, and if nothing was downloaded
        /// every listed archive is extracted again from the local copy. Table styles and
        /// cross-folder copies run last, and the progress dialog is closed whatever happens.
        /// </summary>
        private static void PktS_UpdatePktFiles()
        {
            using WebClient wClient = new();
            try
            {
                Dictionary<string, bool> _updatedPktFolders = new();
                DirectoryInfo fTable = new(AppPath.SubAssemblyDir);
                bool updated = false;
                LogService _ilog = (LogService)App.GetService<ILogService>();
                progressDialog = new();
                AutoCADSrv.ShowModelessWindow(AutoCADSrv.MainWindow.Handle, progressDialog, false);
                progressDialog.Topmost = true;
                progressDialog.pbStatus.Value = 0;
                progressDialog.tbProgress.Text = "Em curso";
                progressDialog.Show();
                // Descargar archivo JSON desde la URL
                wClient.DownloadFile(new Uri(_REMOTE_INFO_URL + _JSON_FILE), Path.Combine(fTable.FullName, _JSON_FILE) ?? "");

                // Llenar la clase PktInformationM con la información del archivo remoto
                PktInformationM.RemoteFiles = new();
                // If the index file is absent, RemoteFiles stays empty: both loops do nothing and
                // DeleteAllFilesExceptRTFiles removes every matching local archive.
                if (new FileInfo(Path.Combine(fTable.FullName, _JSON_FILE) ?? "").Exists)
                {
                    using (StreamReader r = File.OpenText(Path.Combine(fTable.FullName, _JSON_FILE) ?? ""))
                    {
                        // Entries whose Name is empty, a dot name, or has a folder part are
                        // dropped before the dictionary is built, so each key stays a file name
                        // directly inside fTable. ToDictionary throws if two kept entries share a
                        // name.
                        string json = r.ReadToEnd();
                        // Desserializar a una clase del tipo PktFileM
                        PktInformationM.RemoteFiles =
                            JsonConvert.DeserializeObject<IEnumerable<PL.Models.Pkt.PktFileM>>(json)
                                .Where(p => IsPlainFileName(p.Name))
                                .Select(p => (FileName: p.Name, FileClass: p))
                                .ToDictionary(t => t.FileName, t => t.FileClass);
                    }
                }

                // incremento de la barra de progreso
                int progressValue = 1;
                // Integer step per entry. Three entries give 100 / 3 = 33, reaching 99 before the
                // finally block sets 100; more than 100 entries give a step of 0.
                if (PktInformationM.RemoteFiles.Count > 0) progressValue = 100 / PktInformationM.RemoteFiles.Count;
                // Eliminar todos los archivos excepto los remotos 
                DeleteAllFilesExceptRTFiles(fTable);
                // The freshness check looks in App_Data under AppDataC3DILDir using the entry's
                // Name, while download and extraction use SubAssemblyDir and the key. Both names
                // are equal because each key was taken from Name.
                foreach (KeyValuePair<string, PL.Models.Pkt.PktFileM> kvp in PktInformationM.RemoteFiles)
                {
                    // Reset for each entry, so an archive skipped as current does not inherit the
                    // previous entry's result and get copied to the palettes.
                    updated = false;
                    progressDialog.pbStatus.Value += progressValue;
                    progressDialog.tbProgress.Text = progressValue.ToString();
                    // File Name
                    FileInfo lFileName = new(Path.Combine(AppPath.AppDataC3DILDir, _TOOLS_FOLDER_NAME, kvp.Value.Name));
                    // Local directory
                    string localDirectory = Path.Combine(fTable.FullName, Path.GetFileNameWithoutExtension(kvp.Key)) ?? "";
                    // Comparar fecha y hora de los archivos antes de descargar
                    if (!lFileName.Exists
                        || DateTime.Compare(kvp.Value.modified_date_time, lFileName.LastWriteTime) > 0)
                    {
                        // Descargar archivos remotos en la carpeta del archivo json
                        wClient.DownloadFile(new Uri(kvp.Value.url ?? ""), Path.Combine(fTable.FullName, kvp.Key) ?? "");
                        // Verificar si existe el directorio local para eliminarlo
                        if (Directory.Exists(localDirectory))
                        {
                            // Removes the previous extraction, including all subfolders, before
                            // the new archive is unpacked into the same folder.
                            Directory.Delete(localDirectory, true);
                        }
                        // Descomprimir y depositar archivos en el directorio
                        updated = PktU_UnzipFiles(fTable, kvp);
                        // Only downloaded archives are recorded, so an empty dictionary after the
                        // loop means every archive was current. Add throws if two keys match once
                        // their extension is removed, because they map to the same folder.
                        _updatedPktFolders.Add(localDirectory, updated);
                    }
                    if (updated)
                        // Deposita archivos en las carpetas de la paleta
                        PktU_PutFilesOnToolPalate(fTable, kvp, localDirectory);
                }

                // Depositar en la paleta, archivos existentes si el equipo no tiene actualizaciones
                if (_updatedPktFolders.Count <= 0)
                {
                    // Fallback when nothing was downloaded: each listed archive is extracted again
                    // from the copy already in SubAssemblyDir, so the palette folders are refilled
                    // even without updates. Extraction throws if that local archive is missing.
                    _ilog.Inf(_MSG_UPDATE_IG_NOT_FOUND);
                    // Descomprimir los archivos existentes
                    foreach (KeyValuePair<string, PL.Models.Pkt.PktFileM> kvp in PktInformationM.RemoteFiles)
                    {
                        // Local directory
                        string localDirectory = Path.Combine(fTable.FullName, Path.GetFileNameWithoutExtension(kvp.Key)) ?? "";
                        // Extraer archivo PKT
                        updated = PktU_UnzipFiles(fTable, kvp);
                        // Guarda el resultado de la extracción
                        _updatedPktFolders.Add(localDirectory, updated);
                        // Deposita archivos en las carpetas de la paleta
                        if (updated)
                            PktU_PutFilesOnToolPalate(fTable, kvp, localDirectory);
                    }
                }
                // Runs after all extraction, but PktT_GetTableList reads extracted folders under
                // App_Data, not under SubAssemblyDir.
                PktT_SaveXmlInPath();
                // Uses the recorded results to fill folders whose extraction failed with the PKT
                // file from the first successful one.
                PktU_CopyPktDefinitionFilesToAutocad(_updatedPktFolders);
            }
            catch (System.Exception ex) { throw ex; }
            finally
            {
                // Forces the bar to 100 when the integer steps fell short or an exception
                // interrupted the loop.
                progressDialog.pbStatus.Value = 100;
                progressDialog.tbProgress.Text = "Concluído";
                progressDialog.Close();
            }
        }
        #region Table files for ATC
        /// <summary>
        /// Replaces the table styles in the Civil 3D ATC file with those found in the extracted
        /// archives. It clears first and then appends, and each step loads and saves the file
        /// itself. Any error, such as a missing file or TableStyles element, is only written to the
        /// console and does not stop the update.
        /// </summary>
        private static void PktT_SaveXmlInPath()
        {
            try
            {
                // Obtener la ruta del archivo ATC de Civil3D
                string localFilePath = App.GetService<IC3DDataAccess>().GetAtcFile();
                // Limpiar lista de tablas en el archivo
                PktT_ClearTableListOnFile(localFilePath);
                // Obtener lista de tablas
                PktT_AppendNewTableList(PktT_GetTableList(), localFilePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }
        /// <summary>
        /// RemoveAll drops every child and attribute of the first TableStyles element. The file is
        /// saved at once, so the append step reloads the cleared version.
        /// </summary>
        private static void PktT_ClearTableListOnFile(string localFilePath)
        {
            // Cargar el archivo XML
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(localFilePath);
            XmlNodeList xmlNodeList3 = xmlDoc.GetElementsByTagName("TableStyles");
            xmlNodeList3[0].RemoveAll();

            xmlDoc.Save(localFilePath);
        }
        /// <summary>
        /// For each archive in App_Data that matches _TABLE_FILES_PATTERN and has a same-named
        /// extraction folder, takes the first TableStyle under the first TableStyles element of the
        /// first *TableStyles.xml. A folder without such an XML file makes the [0] index throw.
        /// PktT_SaveXmlInPath catches that, leaving the ATC file cleared with nothing appended.
        /// </summary>
        private static List<XmlNode> PktT_GetTableList()
        {
            List<XmlNode> _TableList = new();
            // Obtener la lista de archivos con el patrón "ISR-*layers*.pkt" en la carpeta específica
            DirectoryInfo lTable = new(Path.Combine(AppPath.AppDataC3DILDir, _TOOLS_FOLDER_NAME));
            string tableStylesFileName = "*TableStyles.xml";
            var tableFilesType = Directory.GetFiles(lTable.FullName, _TABLE_FILES_PATTERN);
            foreach (string path in tableFilesType)
            {
                // Ruta al archivo XML
                DirectoryInfo tableLocalDir = new(Path.Combine(Path.Combine(AppPath.AppDataC3DILDir, _TOOLS_FOLDER_NAME), Path.GetFileNameWithoutExtension(path)));
                if (tableLocalDir.Exists)
                {
                    string xmlToLoad = Directory.GetFiles(tableLocalDir.FullName, tableStylesFileName)[0];
                    // Cargar el archivo XML
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(xmlToLoad);
                    // guardar carateristicas tablas
                    XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("TableStyles");
                    // Only one TableStyle is taken per XML file. Example: three extracted folders
                    // yield three nodes, in the order the archives were found.
                    _TableList.Add(xmlNodeList[0].SelectNodes("TableStyle")[0]);
                }
            }
            return _TableList;
        }
        /// <summary>
        /// Each node comes from another XmlDocument and cannot be appended directly. The deep
        /// ImportNode copies its whole subtree into this document first, and the copies go under
        /// the first TableStyles element in list order.
        /// </summary>
        private static void PktT_AppendNewTableList(List<XmlNode> _TableList, string localFilePath)
        {
            // Cargar el archivo XML
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(localFilePath);
            XmlNodeList xmlNodeList3 = xmlDoc.GetElementsByTagName("TableStyles");

            foreach (XmlNode xmlNewValueNode in _TableList)
            {
                XmlNode importNode = xmlDoc.ImportNode(xmlNewValueNode, true);
                xmlNodeList3[0].AppendChild(importNode);
            }

            xmlDoc.Save(localFilePath);
        }
        #endregion
        /// <summary>
        /// Deletes each archive in fTable matching _TABLE_FILES_PATTERN whose exact file name is
        /// not a key of RemoteFiles; matching archives are kept. The comparison is ordinal and
        /// case-sensitive, so ISR-a.pkt and isr-a.pkt count as different names. Extracted folders
        /// are left untouched here.
        /// </summary>
        private static void DeleteAllFilesExceptRTFiles(DirectoryInfo fTable)
        {
            //Borrar LocalPath files not included in the JSON file
            List<string> tableFiles = Directory.GetFiles(fTable.FullName, _TABLE_FILES_PATTERN).ToList();
            foreach (string file in tableFiles)
            {
                bool fileToDelete = false;
                foreach (KeyValuePair<string, PL.Models.Pkt.PktFileM> kvp in PktInformationM.RemoteFiles)
                {
                    if (string.Equals(kvp.Key, Path.GetFileName(file)))
                    {
                        fileToDelete = true;
                        break;
                    }
                }
                if (!fileToDelete)
                {
                    FileInfo deletingFile = new(file);
                    deletingFile.Delete();
                }
            }
        }
        /// <summary>
        /// Copies the extracted PKT file into the resources and resources/Images palette folders,
        /// any *TableStyles.xml into resources, and the downloaded archive into SUB_ASSEMBLY,
        /// overwriting existing copies. Callers invoke it only when extraction found
        /// _TABLE_STYLE_FILE at the top of localDirectory; otherwise FileInfo would receive null
        /// and throw. Steps 3 to 5 repeat earlier copies with the same sources and targets, so the
        /// end state matches a single pass.
        /// </summary>
        private static void PktU_PutFilesOnToolPalate(DirectoryInfo fTable, KeyValuePair<string, PL.Models.Pkt.PktFileM> kvp, string localDirectory)
        {
            string filterForTableStyleFile = "*TableStyles.xml";
            // file to import
            var firstFileFound = Directory.GetFiles(localDirectory, _TABLE_STYLE_FILE).FirstOrDefault();
            FileInfo lFileName = new(firstFileFound);
            // 1 local path
            string localPath = Path.Combine(PathUtils.AssemblyDirectory, _RESOURCES_FOLDER_NAME, _PALETTES_FOLDER_NAME, _IMAGES_FOLDER_NAME, _IMAGES_FOLDER_NAME_2);
            // The target folders exist because PktU_UnzipFiles created them before extraction;
            // File.Copy does not create folders.
            File.Copy(firstFileFound, Path.Combine(localPath, lFileName.Name), true);
            // 2 local path
            localPath = Path.Combine(PathUtils.AssemblyDirectory, _RESOURCES_FOLDER_NAME, _PALETTES_FOLDER_NAME, _IMAGES_FOLDER_NAME);
            File.Copy(firstFileFound, Path.Combine(localPath, lFileName.Name), true);
            // The TableStyles XML is optional; when several files match, only the first one
            // returned is copied.
            if (Directory.GetFiles(localDirectory, filterForTableStyleFile).Length != 0)
            {
                var firstFileFound4 = Directory.GetFiles(localDirectory, filterForTableStyleFile).FirstOrDefault();
                FileInfo lFileName5 = new(firstFileFound4);
                // 1 Local path pkt file TableStyle
                localPath = Path.Combine(PathUtils.AssemblyDirectory, _RESOURCES_FOLDER_NAME, _PALETTES_FOLDER_NAME, _IMAGES_FOLDER_NAME);
                File.Copy(firstFileFound4, Path.Combine(localPath, lFileName5.Name), true);
            }

            // 2 Copy the downloaded file to the sub assembly folder
            FileInfo fileJsonInFolder = new(Path.Combine(fTable.FullName, kvp.Key) ?? "");
            // The archive itself, not its contents, goes to SUB_ASSEMBLY under its own file name.
            localPath = Path.Combine(
                PathUtils.AssemblyDirectory
                , _RESOURCES_FOLDER_NAME
                , _PALETTES_FOLDER_NAME
                , _SUB_ASSEMBLY_FILE);
            File.Copy(fileJsonInFolder.FullName, Path.Combine(localPath, fileJsonInFolder.Name), true);

            // 3 Local path
            // from local folder copy to folder for packages
            localPath = Path.Combine(
                PathUtils.AssemblyDirectory
                , _RESOURCES_FOLDER_NAME
                , _PALETTES_FOLDER_NAME
                , _IMAGES_FOLDER_NAME
                , _IMAGES_FOLDER_NAME_2);
            File.Copy(firstFileFound, Path.Combine(localPath, lFileName.Name), true);
            // 4 Local path
            // from local folder copy to folder for packages
            localPath = Path.Combine(
                PathUtils.AssemblyDirectory
                , _RESOURCES_FOLDER_NAME
                , _PALETTES_FOLDER_NAME
                , _IMAGES_FOLDER_NAME);
            File.Copy(firstFileFound, Path.Combine(localPath, lFileName.Name), true);
            if (Directory.GetFiles(localDirectory, filterForTableStyleFile).Length != 0)
            {
                var firstFileFound4 = Directory.GetFiles(localDirectory, filterForTableStyleFile).FirstOrDefault();
                FileInfo lFileName5 = new(firstFileFound4);
                // 5 Local path
                localPath = Path.Combine(PathUtils.AssemblyDirectory, _RESOURCES_FOLDER_NAME, _PALETTES_FOLDER_NAME, _IMAGES_FOLDER_NAME);
                File.Copy(firstFileFound4, Path.Combine(localPath, lFileName5.Name), true);
            }
        }
        /// <summary>
        /// Copies the PKT file into the folders that were not updated
        /// </summary>
        /// <param name="_updatedPktFolders"></param>
        private static void PktU_CopyPktDefinitionFilesToAutocad(Dictionary<string, bool> _updatedPktFolders)
        {
            // DEPOSITAR LOS ARCHIVOS EN EL FOLDER CORRESPONDIENTE
            // get directory that it contains updated files
            string _updatedFromThisFolder = string.Empty;
            // The source is the first folder recorded as successfully extracted during
            // enumeration; if none succeeded, nothing is copied. Example: with A true, B false and
            // C true, only B receives A's PKT file.
            string filterForPktFiles = _TABLE_STYLE_FILE;
            foreach (KeyValuePair<string, bool> kvp in _updatedPktFolders)
            {
                if (kvp.Value)
                {
                    _updatedFromThisFolder = kvp.Key;
                    break;
                }
            }

            // copy the updated files to the remaining folders that don't were updated
            foreach (KeyValuePair<string, bool> kvp in _updatedPktFolders)
            {
                // Update Ig folders only
                if (!kvp.Value && !string.IsNullOrEmpty(_updatedFromThisFolder))
                {
                    // Searches subfolders too, unlike the top-level checks elsewhere. The copy
                    // overwrites the file in the target folder, which must already exist.
                    var _updatedPktFile = Directory.GetFiles(_updatedFromThisFolder, filterForPktFiles, SearchOption.AllDirectories).FirstOrDefault();
                    if (_updatedPktFile != null)
                        File.Copy(_updatedPktFile, Path.Combine(kvp.Key, Path.GetFileName(_updatedPktFile)), true);
                }
            }
        }
        /// <summary>
        /// Extracts the archive named by the key into fTable/&lt;name without extension&gt;,
        /// emptying or creating that folder first because ExtractToDirectory does not overwrite
        /// existing files. Success means _TABLE_STYLE_FILE sits directly in the folder; subfolders
        /// are not searched. An archive without that file is extracted ten times and returns false,
        /// while an exception from extraction ends the loop at once.
        /// </summary>
        private static bool PktU_UnzipFiles(DirectoryInfo fTable, KeyValuePair<string, PL.Models.Pkt.PktFileM> kvp)
        {
            bool updated = false;
            var filterForPktFiles = _TABLE_STYLE_FILE;
            int updateAttempt = 0;
            // Makes sure the palette target folders exist before any caller copies into them.
            PktT_DeleteFilesExcep_ISR_tables_and_sub_assemblies_metas();
            do// Descomprimir carpeta a carpeta
            {
                DirectoryInfo localDirectory = new(Path.Combine(fTable.FullName, Path.GetFileNameWithoutExtension(kvp.Key)) ?? "");
                if (localDirectory.Exists)
                {
                    foreach (var f in localDirectory.GetFiles())
                    {
                        f.Delete();
                    }
                    foreach (var d in localDirectory.GetDirectories())
                    {
                        d.Delete(true);
                    }
                }
                else
                {
                    Directory.CreateDirectory(Path.Combine(fTable.FullName, Path.GetFileNameWithoutExtension(kvp.Key)) ?? "");
                }
                ZipFile.ExtractToDirectory(Path.Combine(fTable.FullName, kvp.Key) ?? "", Path.Combine(fTable.FullName, Path.GetFileNameWithoutExtension(kvp.Key)) ?? "");
                if (Directory.GetFiles(Path.Combine(fTable.FullName, Path.GetFileNameWithoutExtension(kvp.Key)) ?? "", filterForPktFiles).Length != 0)
                {
                    updated = true;
                }
                updateAttempt++;
            }
            while (!updated && updateAttempt < 10);
            return updated;
        }
        /// <summary>
        /// Creates the Palettes folder, its resources and resources/Images subfolders, and
        /// SUB_ASSEMBLY beside the assembly when they are missing; it deletes nothing.
        /// </summary>
        private static void PktT_DeleteFilesExcep_ISR_tables_and_sub_assemblies_metas()
        {
            var localPathResJsonIni = Path.Combine(
           PathUtils.AssemblyDirectory
           , _RESOURCES_FOLDER_NAME
           , _PALETTES_FOLDER_NAME);
            if (!Directory.Exists(localPathResJsonIni))
            {
                Directory.CreateDirectory(localPathResJsonIni);
            }
            // 2 Local path
            // from local folder copy to folder for packages
            var localPath2 = Path.Combine(
                PathUtils.AssemblyDirectory
                , _RESOURCES_FOLDER_NAME
                , _PALETTES_FOLDER_NAME
                , _IMAGES_FOLDER_NAME);
            if (!Directory.Exists(localPath2))
            {
                Directory.CreateDirectory(localPath2);
            }
            // 4 local path
            // from local folder copy to folder for packages
            var localPath3 = Path.Combine(
           PathUtils.AssemblyDirectory
           , _RESOURCES_FOLDER_NAME
           , _PALETTES_FOLDER_NAME
           , _IMAGES_FOLDER_NAME
           , _IMAGES_FOLDER_NAME_2);
            if (!Directory.Exists(localPath3))
            {
                Directory.CreateDirectory(localPath3);
            }
            // 3 Local path
            // definitions CDS code
            var subAssembliesDir = Path.Combine(
                PathUtils.AssemblyDirectory
                , _RESOURCES_FOLDER_NAME
                , _PALETTES_FOLDER_NAME
                , _SUB_ASSEMBLY_FILE);
            if (!Directory.Exists(subAssembliesDir))
            {
                Directory.CreateDirectory(subAssembliesDir);
            }
        }

        /// <summary>
        /// Accepts only a bare file name. Example: x.pkt passes, but sub/x.pkt fails because
        /// GetFileName returns x.pkt, which differs from the input. Null, empty, . and .. fail
        /// outright.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "."
                && name != ".."
                && string.Equals(Path.GetFileName(name), name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Builds the default model written when no status file exists. It has one entry per
        /// DefaultPkt name, keyed by that name, with a relative App_Data url and the current time
        /// as modification date. PktS_UpdatePktFiles replaces these entries with the remote index
        /// before using them.
        /// </summary>
        private static PL.Models.Pkt.PktUpdateM GetFakePktForSilentPkt()
        {
            var localPkt = new PL.Models.Pkt.PktUpdateM
            {
                BaseURL = _REMOTE_INFO_URL,
                RemoteFiles = new()
            };
            foreach (string file in DefaultPkt)
            {
                localPkt.RemoteFiles.Add(file, new PL.Models.Pkt.PktFileM() { url = Path.Combine(_TOOLS_FOLDER_NAME, file) ?? "", modified_date_time = DateTime.Now });
            }

            return localPkt;
        }
        #endregion
    }
}
