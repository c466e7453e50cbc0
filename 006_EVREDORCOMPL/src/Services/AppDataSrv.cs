/*
 * Keeps one shared copy of the user's status and the client's identity. The first use of Instance
 * reads both files from DataIO.WorkingFolder and uses defaults when a file is absent. Nothing is
 * written back until a caller passes an object and its file name to SaveData.
 */
using System;
using System.IO;
using EVREDOR.COM.PL.Models;
using EVREDOR.COM.PL.Utils;

namespace EVREDOR.COM.PL.Services
{
    /// <summary>
    /// The user's status and client data, read from and saved to JSON files in DataIO.WorkingFolder.
    /// </summary>
    public class AppDataSrv
    {
        private static AppDataSrv _instance;
        public static AppDataSrv Instance => _instance ??= new AppDataSrv();

        public AppClientM AppClient { get; set; }
        public AppStatusM AppStatus { get; set; }

        private AppDataSrv()
        {
            AppStatus = ReadData<AppStatusM>(Consts.AppConfigPathes.AppStatus) ?? new AppStatusM();
            // When the client file is absent, each run gets a new random ClientUid until the
            // client is saved.
            AppClient = ReadData<AppClientM>(ResourceStrings.GetResourceString(18666)) ?? new AppClientM { ClientUid = Guid.NewGuid().ToString() };
        }

        public void SaveData<T>(T data, string name)
        {
            DataIO.Write<T>(data, Path.Combine(DataIO.WorkingFolder, name));
        }

        private static T ReadData<T>(string name) where T : class
        {
            string path = Path.Combine(DataIO.WorkingFolder, name);
            return File.Exists(path) ? DataIO.Read<T>(path) : null;
        }
    }
}
