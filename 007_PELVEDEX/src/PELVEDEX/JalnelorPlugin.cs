/*
 * Sets up the tab hiding when AutoCAD loads the extension. It hides the listed tabs once the
 * ribbon palette set is created, then arranges for the commands class to hide them again each time
 * a document finishes opening. Its list and comparison logic repeat those in the commands class.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Windows;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Ribbon;
using AcRibbon = Autodesk.Windows.RibbonControl;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PELVEDEX
{
    /// <summary>
    /// AutoCAD calls Initialize when the assembly loads and Terminate when it unloads.
    /// </summary>
    public class JalnelorPlugin : IExtensionApplication
    {
        /// <summary>
        /// 初始化模块
        /// </summary>
        #region
        public void Initialize()
        {
            // Both handlers are anonymous lambdas, so they cannot be unsubscribed later, and
            // Terminate does not try to.
            RibbonServices.RibbonPaletteSetCreated += (s, e) => RibCntrl_Initialized();
            // Each newly created document gets a fresh JalnelorCommands instance whose
            // AcDoc_EndDwgOpen runs when that document's drawing finishes opening.
            AcApp.DocumentManager.DocumentCreated += (s, e) => e.Document.EndDwgOpen += new JalnelorCommands().AcDoc_EndDwgOpen;
        }

        /// <summary>
        /// Same hiding routine as in the commands class, run once the ribbon is created; the list
        /// has to be kept in step by hand.
        /// </summary>
        private void RibCntrl_Initialized()//取消建块选项卡显示
        {
            List<string> ar = new List<string>() {

                "ID_Tab_DefTab_Panel_ATTDEF",
                "ID_Tab_DefTab_Panel_ATTDEF2",
				"ID_Tab_DefTab_Panel_ATTIDFLD",
                "ID_Tab_DefTab_Panel_ATTOFFST",
                "ID_Tab_DefTab_Panel_ATTTOOL",
                "ID_Tab_DefTab_Panel_ATTIDBUBB",
                "ID_Tab_DefTab_Panel_ATTSCALE",
                "ID_Tab_DefTab_Panel_WDEFSEL",
                "ID_Tab_DefTab_Panel_SAVEBLK",
                "ID_Tab_DefTab_Panel_SAVEWBLK",
                "ID_Tab_DefTab_Panel_WBLK",
                "ID_Tab_DefTab_Panel_ATTEXPLMD"
            };
            // For each tab, the inner loop stops at the first listed name that matches, and only a
            // visible tab is hidden.
            foreach (RibbonTab tab in GetRibbonCtrl().Tabs)
            {
                var rtName = tab.AutomationName;
                foreach (var stringA in ar)
                {
                    if (IsSameString(rtName, stringA))
                    {
                        if (tab.IsVisible)
                        {
                            tab.IsVisible = false;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Upper-cases both sides before comparing, so any non-null names that differ only in case
        /// are treated as equal.
        /// </summary>
        private bool IsSameString(string str1, string str2)
        {
            bool bIsSame = false;
            if (str1.ToUpper() == str2.ToUpper())
            {
                bIsSame = true;
            }
            return bIsSame;
        }

        private Editor GetEditor()
        {
            return AcApp.DocumentManager.MdiActiveDocument.Editor;
        }
        private AcRibbon GetRibbonCtrl()
        {
            return RibbonServices.RibbonPaletteSet.RibbonControl;
        }
        #endregion
        /// <summary>
        /// 终止模块函数
        /// </summary>
        #region
        public void Terminate()
        {
        }
        #endregion
    }
}
