/*
 * Declares the Civil 3D command MT_SurfFromDisReg for building a surface from DIS and REG files,
 * together with the display name the application shows and the name of its options file.
 */
using Autodesk.AutoCAD.Runtime;
using SyroVel.PL.Models;
using System;
using System.Runtime.CompilerServices;

namespace SyroVel.C3DData.Commands
{
    public class SurfaceFromDisRegCmd : IC3DCmd
    {
        /// <summary>
        /// AutoCAD command name registered through CommandMethod on Execute. Typing it at the
        /// command line runs Execute.
        /// </summary>
        private const string C3D_CMD_NAME = "MT_SurfFromDisReg";
        private const string C3D_CMD_OPTIONS_FILE_NAME = "surfacefromdisreg.options";

        /// <summary>
        /// The name under which the application lists this command.
        /// </summary>
        public const string APP_CMD_NAME = "Surface from DIS REG";

        public string Version
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        /// <summary>
        /// Static, so every instance of the command shares one settings model.
        /// </summary>
        public static SurfaceFromDisRegM CmdSettings;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [CommandMethod(C3D_CMD_NAME)]
        public void Execute()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SurfaceFromDisRegM GetCmdSettings()
        {
            SurfaceFromDisRegM settings = null;

            return settings;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveCmdSettings()
        {
        }
    }
}
