/*
 * Holds the fixed names the message client uses: the message server's base address and its
 * relative API paths, local file and folder names, workspace titles, setup INI keys and version
 * labels. The status file name is looked up once through ResourceStrings, when AppConfigPathes is
 * first used. Consts and AppData copy that same string, so every caller saves and reads the status
 * file under one name.
 */
using System;

namespace EVREDOR.COM
{
    public static class Cnst
    {
        public static class C
        {
            /// <summary>
            /// The message server: the setting EVREDOR_MSG_SERVER (environment), else this machine.
            /// </summary>
            public static string ResurlBaseAdress => Environment.GetEnvironmentVariable("EVREDOR_MSG_SERVER") ?? "http://127.0.0.1:5080/";
            /// <summary>
            /// These are relative paths with no leading slash. If they are joined to the base by
            /// Uri resolution, as HttpClient.BaseAddress does, the base must end in "/" or its last
            /// segment is dropped, and this matters for an EVREDOR_MSG_SERVER value.
            /// </summary>
            public const string ResurlAppUserMessage = "api/AppUserMessage/";
            public const string ResurlMessageUserAll = "api/MessageToUser";
            public const string ResurlMessageUserPublic = "api/MessageToUser/Public";
            public const string ResurlMessageUserPublicAction = "api/MessageToUser/PublicAction";
            public const string ResurlMessageUserViewsUpdate = "api/MessageToUser/ViewsUpdate";
            public const string ResurlClientAction = "api/ClientAction";
            public const string SendappFolder = "Sendapp";
            public const string ClFirstRunInd = "FirstRun.ind";
        }
    }
}

namespace EVREDOR.COM.PL
{
    public static class Consts
    {
        public const string C_ABOUT_WORKSPACES = "About";
        public const string C_ALL_PUBLIC_MESSAGES_WORKSPACES = "All public messages";
        public const string C_ABOUT_FILE_PATH_IN_RESOURCES = "EVREDOR.COM.PL.Resources";
        public const string C_ABOUT_FILE_NAME = "About.rtf";
        /// <summary>
        /// These are section and key names for a setup INI. Read through INIIOSrv.GetInfo, they
        /// match without regard to case, and a missing one gives an empty string.
        /// </summary>
        public const string C_REG_SEC_INSTYPE4 = "Setup";
        public const string C_INI_KEYW_INSTALL_VER = "InstallVersion";
        public const string C_INI_KEYW_INSTALL_VER_OLD = "InstallVersionOld";
        public const string C_VER_PREICON_GENERAL_SHORT = "Ver.";
        public const string C_VER_PREICON_OLD = "Old ver.";
        /// <summary>
        /// This is copied from AppConfigPathes.AppStatus during Consts' type initialization, which
        /// runs the nested class's initializer first.
        /// </summary>
        public static readonly string C_PARAMETERS_FILE_PATH = AppConfigPathes.AppStatus;

        public static class AppConfigPathes
        {
            /// <summary>
            /// The status file: every name the callers save it under is this one.
            /// </summary>
            public static readonly string AppStatus = ResourceStrings.GetResourceString(18246);
        }
    }

    public static class AppData
    {
        public static class DataListNames
        {
            public static readonly string AppStatus = Consts.AppConfigPathes.AppStatus;
        }
    }
}
