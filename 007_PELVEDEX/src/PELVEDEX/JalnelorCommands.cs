/*
 * Hides a fixed set of ribbon tabs each time a drawing finishes opening, and lets LISP code show
 * or hide any ribbon tab by name. Both paths walk the ribbon control's tabs and match each tab's
 * AutomationName against a requested name with a case-insensitive comparison. The LISP entry point
 * checks its arguments first and returns nil when they are invalid or when no tab matches.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Windows;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Ribbon;
using AcRibbon = Autodesk.Windows.RibbonControl ;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;


namespace PELVEDEX
{
    public class JalnelorCommands
    {
        /// <summary>
        /// Handler for a document's EndDwgOpen event, attached per document by the plugin, so the
        /// listed tabs are hidden again after every drawing opens; it never makes a tab visible.
        /// </summary>
        internal void AcDoc_EndDwgOpen(object sender, Autodesk.AutoCAD.ApplicationServices.DrawingOpenEventArgs e)//取消建块选项卡显示
        {
            // Tab names to hide; these must match the ones in the plugin's ribbon-created handler.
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
            foreach (RibbonTab tab in GetRibbonCtrl().Tabs)
            {
                var rtName = tab.AutomationName;
                // A tab is checked against each listed name until one matches; the break then
                // stops the search for that tab, since one match is enough.
                foreach (var stringA in ar)
                {
                    if (IsSameString(rtName, stringA))
                    {
                        // Only a visible tab is changed; a tab that is already hidden is left
                        // alone.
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
        /// Takes two arguments, a tab name and the keyword "显示" or "隐藏", and returns T as soon as a
        /// tab with that name is found, even if its state did not change.
        /// </summary>
        [LispFunction("RibbonTeamCAD")]
        public TypedValue RibbonTeamCAD(ResultBuffer args)
        {
            Editor ed = GetEditor();
            if (!ValidateLispArgs(ed, args))
            {
                // Invalid arguments give nil, after ValidateLispArgs has written the reason to the
                // command line.
                return new TypedValue((int)LispDataType.Nil);
            }
            var objs = args.AsArray();
            string stAname = Convert.ToString(objs[0].Value);
            string stInteractive = Convert.ToString(objs[1].Value);

            var ribbonControl = GetRibbonCtrl();
            foreach (RibbonTab tab in ribbonControl.Tabs)
            {
                var rtName = tab.AutomationName;
                // Only the first tab whose name matches is handled, because the return below ends
                // the loop.
                if (IsSameString(rtName, stAname))
                {
                    if (IsSameString(stInteractive, "显示"))
                    {
                        // With "显示", a hidden tab is made visible and active, and a visible tab is
                        // only made active.
                        if (!tab.IsVisible)
                        {
                            tab.IsVisible = true;
                            tab.IsActive = true;
                        }
                        else
                        {
                            tab.IsActive = true;
                        }
                    }
                    else if (IsSameString(stInteractive, "隐藏"))
                    {
                        // With "隐藏", a visible tab is hidden and deactivated; a tab that is
                        // already hidden is left unchanged.
                        if (tab.IsVisible)
                        {
                            tab.IsVisible = false;
                            tab.IsActive = false;
                        }
                    }
                    return new TypedValue((int)LispDataType.T_atom);
                }
            }
            // Reached when no tab name matches, so the caller gets nil.
            return new TypedValue((int)LispDataType.Nil);
        }

        /// <summary>
        /// Returns false at once for a null buffer or a count other than two. Otherwise it checks
        /// both values and reports each failure, so an empty name and a bad keyword print two
        /// messages.
        /// </summary>
        private bool ValidateLispArgs(Editor ed, ResultBuffer args)
        {
            bool bIsValidate = true;
            if (args == null)
            {
                ed.WriteMessage("************LispFunction接口调用时，检测到参数为空************");
                bIsValidate = false;
                return bIsValidate;
            }

            if (args.AsArray().Length != 2)
            {
                ed.WriteMessage("************LispFunction接口调用时，检测到参数数量不正确************");
                bIsValidate = false;
                return bIsValidate;
            }
            var objs = args.AsArray();
            // Convert.ToString turns a null value into an empty string, which the first check
            // below rejects.
            string stAname = Convert.ToString(objs[0].Value);
            string stInteractive = Convert.ToString(objs[1].Value);
            if (string.IsNullOrEmpty(stAname))
            {
                ed.WriteMessage("************第一个参数为空************");
                bIsValidate = false;
            }

            // Keywords are matched without regard to case, although these two keywords have no
            // letter case.
            if (!IsSameString(stInteractive, "显示") && !IsSameString(stInteractive, "隐藏"))
            {

                ed.WriteMessage("************第二个参数为(" + stInteractive + ")。\n" +
                    "不在期望值 (\"显示\",\"隐藏\")之间************");
                bIsValidate = false;
            }
            return bIsValidate;
        }

        private Editor GetEditor()
        {
            return AcApp.DocumentManager.MdiActiveDocument.Editor;
        }
        private AcRibbon GetRibbonCtrl()
        {
            // The plugin defers its first hiding pass to the RibbonPaletteSetCreated event, so
            // this is called only after the palette set has been created.
            return RibbonServices.RibbonPaletteSet.RibbonControl;
        }
        /// <summary>
        /// Compares by upper-casing both strings, so "id_tab_deftab_panel_wblk" matches
        /// "ID_Tab_DefTab_Panel_WBLK"; neither argument may be null, because ToUpper is called on
        /// both.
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
    }
}
