/*
 * Exposes AutoCAD LISP functions that check whether a product is licensed and hand the answer back
 * to the LISP caller as a one-item result list holding 1 (licensed) or -1 (not licensed or
 * failed). Each entry point first tries to load an extra library from the plug-in folder, then
 * parses the LISP arguments into a product name, a version and the remaining strings. Before
 * calling the license library, the product name may be swapped for a package name, chosen by which
 * package license file sits beside this assembly. A separate path loads a license library by
 * reflection and caches each product/version result in History, so a later check for a licensed
 * pair returns at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Valtevia.ClientCommon;

namespace Valtevia.Client.AutoCAD
{
    /// <summary>
    /// Holds no instance state; the only field is static, so every instance AutoCAD creates for the
    /// LISP functions shares it.
    /// </summary>
    public class JalnelorCommands
    {
        /// <summary>
        /// Static, so it is shared across every instance of the class; it is only read, in
        /// Subscribe2AutoCADEvents.
        /// </summary>
        private static bool _isSubscribed;

        /// <summary>
        /// Callable from LISP, e.g. (JalnelorProtection "cad-hv" "20"), and returns a list whose
        /// single item is 1 when licensed and -1 otherwise.
        /// </summary>
        [LispFunction("JalnelorProtection")]
        public ResultBuffer JalnelorProtection(ResultBuffer args)
        {
            RegisterAdditionalLibraries();
            return ValidateLicenseByInputVer2(args);
        }

        /// <summary>
        /// Counterpart of JalnelorProtection that routes to the Vega check, which needs a third
        /// argument besides name and version.
        /// </summary>
        public ResultBuffer VegaProtection(ResultBuffer args)
        {
            RegisterAdditionalLibraries();
            return ValidateLicenseByInputVerVega(args);
        }

        [Obsolete("Subscribe2AutoCADEvents is deprecated, please do not use it.")]
        private void Subscribe2AutoCADEvents()
        {
            // The handler is attached only while the static flag is false.
            if (!_isSubscribed)
            {
                // BeginQuit fires as AutoCAD starts to close, which gives the handler a chance to
                // release the shared license before the process exits.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.BeginQuit += AutoCAD_BeginQuit;
            }
        }

        [Obsolete("AutoCAD_QuitWillStart is deprecated, please do not use it.")]
        private void AutoCAD_QuitWillStart(object? sender, EventArgs e)
        {
        }

        [Obsolete("GetAllAutoCADProcess is deprecated, please do not use it.")]
        private Process[] GetAllAutoCADProcess(string name = "acad")
        {
            // GetProcessesByName matches the process name without the ".exe" extension, so "acad"
            // finds every running AutoCAD instance, this one included.
            return System.Diagnostics.Process.GetProcessesByName(name);
        }

        [Obsolete("AutoCAD_BeginQuit is deprecated, please do not use it.")]
        private void AutoCAD_BeginQuit(object? sender, EventArgs e)
        {
            // 关闭autocad时，检查是否有其他autocad正在运行
            if (GetAllAutoCADProcess("acad").Count() <= 1)
            {
                // A count of one means only the closing instance is left, so the shared license
                // state is released only when no other AutoCAD still needs it.
                Valtevia.ClientCommon.CommonLic.Dispose();
            }
        }

        /// <summary>
        /// Parses LISP arguments as (name version stopVariable extra...) and asks
        /// CommonLic.GetLicenseVega for a verdict; any exception is printed and counts as failure,
        /// so the caller always gets a one-item result.
        /// </summary>
        private ResultBuffer ValidateLicenseByInputVerVega(ResultBuffer args, bool IsAboutWindowMustBeShown = false)
        {
            ResultBuffer result = new ResultBuffer();
            // Preset to -1 so that every early return reports failure with the same single-value
            // shape as a normal result.
            TypedValue tvRST = new TypedValue((int)DxfCode.CLShapeText, -1);
            if (args == null)
            {
                Print("授权参数缺失!");
                result.Add(tvRST);
                return result;
            }

            List<string> lstArgs = new List<string>();
            // Entries whose Value is null are dropped, so any later arguments shift left and take
            // their positions.
            foreach (TypedValue item in args.AsArray())
            {
                if (item.Value != null)
                {
                    lstArgs.Add(item.Value.ToString());
                }
            }

            // Three values are needed here: product name, version and the stop variable passed to
            // GetLicenseVega.
            if (lstArgs.Count < 3)
            {
                Print("授权参数至少需要两个，例如：JalnelorProtection cad-hv 20");
                result.Add(tvRST);
                return result;
            }

            // Example: ("cad-hv" "20" "S" "a") gives prodName "cad-hv", prodVer "20", stopVariable
            // "S", and after RemoveRange lstArgs holds only "a".
            string prodName = lstArgs.ElementAt(0);
            string prodVer = lstArgs.ElementAt(1);
            string stopVariable = lstArgs.ElementAt(2);
            // Removing the three positional values leaves only the extra arguments, which are
            // passed on as a list.
            lstArgs.RemoveRange(0, 3);

            // If a package license file is found and the product belongs to that package, the
            // package name replaces the product name; an empty result keeps the original name.
            string appName = UpdateAppNameByAppPackageName(prodName, prodVer);
            if (!string.IsNullOrEmpty(appName))
            {
                prodName = appName;
            }

            bool bRST = false;
            try
            {
                // Both branches pass a list; when no extras remain the call gets a new empty list,
                // which matches the now-empty lstArgs.
                if (lstArgs.Count > 0)
                {
                    bRST = Valtevia.ClientCommon.CommonLic.GetLicenseVega(prodName, prodVer, stopVariable, lstArgs, IsAboutWindowMustBeShown);
                }
                else
                {
                    bRST = Valtevia.ClientCommon.CommonLic.GetLicenseVega(prodName, prodVer, stopVariable, new List<string>(), IsAboutWindowMustBeShown);
                }
            }
            catch (System.Exception ex)
            {
                Print(ex.Message);
            }

            // Maps the boolean verdict onto the integer LISP callers test: true becomes 1, false
            // or a thrown exception stays -1.
            int nRST = -1;
            if (bRST)
            {
                nRST = 1;
            }
            else
            {
                nRST = -1;
            }

            // The verdict goes back under the same DXF group code as the failure value, so callers
            // read one integer in both cases.
            tvRST = new TypedValue((int)DxfCode.CLShapeText, nRST);
            result.Add(tvRST);
            return result;
        }

        /// <summary>
        /// Same flow as the Vega check but with two positional values (name, version) and a call to
        /// CommonLic.GetLicense; the optional flag is passed through to ask the library to show its
        /// window.
        /// </summary>
        private ResultBuffer ValidateLicenseByInputVer2(ResultBuffer args, bool IsAboutWindowMustBeShown = false)
        {
            ResultBuffer result = new ResultBuffer();
            TypedValue tvRST = new TypedValue((int)DxfCode.CLShapeText, -1);
            if (args == null)
            {
                Print("授权参数缺失!");
                result.Add(tvRST);
                return result;
            }

            List<string> lstArgs = new List<string>();
            foreach (TypedValue item in args.AsArray())
            {
                if (item.Value != null)
                {
                    lstArgs.Add(item.Value.ToString());
                }
            }

            // Fewer than two non-null arguments cannot form a name/version pair, so the check
            // fails without calling the license library.
            if (lstArgs.Count < 2)
            {
                Print("授权参数至少需要两个，例如：JalnelorProtection cad-hv 20");
                result.Add(tvRST);
                return result;
            }

            string prodName = lstArgs.ElementAt(0);
            string prodVer = lstArgs.ElementAt(1);
            // Example: ("cad-hv" "20" "x") leaves lstArgs holding only "x" after the first two are
            // removed.
            lstArgs.RemoveRange(0, 2);

            string appName = UpdateAppNameByAppPackageName(prodName, prodVer);
            if (!string.IsNullOrEmpty(appName))
            {
                prodName = appName;
            }

            bool bRST = false;
            try
            {
                if (lstArgs.Count > 0)
                {
                    // An exception thrown here is caught below and printed, so bRST stays false
                    // and the caller gets -1.
                    bRST = Valtevia.ClientCommon.CommonLic.GetLicense(prodName, prodVer, lstArgs, IsAboutWindowMustBeShown);
                }
                else
                {
                    bRST = Valtevia.ClientCommon.CommonLic.GetLicense(prodName, prodVer, new List<string>(), IsAboutWindowMustBeShown);
                }
            }
            catch (System.Exception ex)
            {
                Print(ex.Message);
            }

            int nRST = -1;
            if (bRST)
            {
                nRST = 1;
            }
            else
            {
                nRST = -1;
            }

            tvRST = new TypedValue((int)DxfCode.CLShapeText, nRST);
            result.Add(tvRST);
            return result;
        }

        /// <summary>
        /// Callable from LISP with the same arguments as JalnelorProtection.
        /// </summary>
        [LispFunction("JalnelorAbout")]
        public ResultBuffer JalnelorAbout(ResultBuffer args)
        {
            RegisterAdditionalLibraries();
            // Same check as JalnelorProtection, with the flag set so the library is asked to show
            // its window.
            return ValidateLicenseByInputVer2(args, true);
        }

        /// <summary>
        /// Vega counterpart of JalnelorAbout: same arguments as VegaProtection, with the
        /// show-window flag set to true.
        /// </summary>
        public ResultBuffer VegaAbout(ResultBuffer args)
        {
            RegisterAdditionalLibraries();
            return ValidateLicenseByInputVerVega(args, true);
        }

        /// <summary>
        /// Variant of the name/version check that goes through GetLicenseByDll, so the verdict
        /// comes from a reflectively loaded library and is cached in History.
        /// </summary>
        private ResultBuffer ValidateLicenseByInput(ResultBuffer args, bool IsAboutWindowMustBeShown = false)
        {
            ResultBuffer result = new ResultBuffer();
            TypedValue tvRST = new TypedValue((int)DxfCode.CLShapeText, -1);
            if (args == null)
            {
                Print("授权参数缺失!");
                result.Add(tvRST);
                return result;
            }

            List<string> cadArgs = new List<string>();
            foreach (TypedValue item in args.AsArray())
            {
                if (item.Value != null)
                {
                    cadArgs.Add(item.Value.ToString());
                }
            }

            if (cadArgs.Count < 2)
            {
                Print("授权参数至少需要两个，例如：JalnelorProtection cad-hv 20");
                result.Add(tvRST);
                return result;
            }
            string appName = cadArgs.ElementAt(0);
            string appVer = cadArgs.ElementAt(1);
            // Unlike the other two checks, the package lookup runs before the positional values
            // are removed; the order has no effect because it only reads the first two values.
            string tempAppName = UpdateAppNameByAppPackageName(appName, appVer);
            if (!string.IsNullOrEmpty(tempAppName))
            {
                appName = tempAppName;
            }

            // Only the extra arguments are left for GetLicenseByDll after the name and version are
            // removed.
            cadArgs.RemoveRange(0, 2);

            bool bRST = false;
            try
            {
                if (cadArgs.Count > 0)
                {
                    bRST = GetLicenseByDll(appName, appVer, cadArgs, IsAboutWindowMustBeShown);
                }
                else
                {
                    bRST = GetLicenseByDll(appName, appVer, new List<string>(), IsAboutWindowMustBeShown);
                }

            }
            catch (System.Exception ex)
            {
                Print(ex.Message);
            }

            int nRST = -1;
            if (bRST)
            {
                nRST = 1;
            }
            else
            {
                nRST = -1;
            }
            tvRST = new TypedValue((int)DxfCode.CLShapeText, nRST);
            result.Add(tvRST);
            return result;
        }

        /// <summary>
        /// GetLicenseByDll
        /// </summary>
        /// <param name="productID">the module type</param>
        /// <param name="productVersion">the verion of CAD or REVIT</param>
        /// <param name="args">other args</param>
        /// <param name="isMustDisplay">displayFlag</param>
        /// <returns>BOOL</returns>
        private bool GetLicenseByDll(string productID, string productVersion, List<string> args = null, bool isMustDisplay = false)
        {
            //检查History中是否已授权过, are same used in CAD and REVIT
            AppItem item = History.AddItem(new AppItem(productID, productVersion));
            // History.AddItem returns an entry for this product/version pair; once a check has
            // succeeded the flag is set, so repeat calls skip loading the library.
            if (item.IsLicensed)
            {
                return true;
            }


            bool bRST = false;
            object[] invokeArgs = { productID, productVersion, args, isMustDisplay };
            // Mode 2 ignores the product name and always builds the same file name from the ACAD
            // and Omni constants in GetDllName.
            string dllName = GetDllName(productID, mode: 2);

            // LoadFile needs an absolute path, so the name is joined to the folder this assembly
            // was loaded from; a missing file throws and the LISP wrapper prints the message and
            // returns -1.
            Assembly myDll = Assembly.LoadFile(System.IO.Path.Combine(AssemblyDirectory, dllName));
            Type dllUIClass = null;   //load form which is designed in ClientCommon

            //search for the right Type name, will work on either ClientCommon.dll
            // or ACAD_000000.dll or ACAD_000001.dll
            foreach (Type t in myDll.GetExportedTypes())
            {
                // Name matching ignores the namespace, so the first exported type named CommonLic
                // is used in whichever library was loaded.
                if (t.Name == "CommonLic")        //make sure this is the only class name in all dll
                {
                    dllUIClass = t;
                    break;
                }
            }
            if (dllUIClass == null)
            {
                throw new System.Exception("Error CommonLic1.");
            }
            string method = "GetLicense";
            // Looks up the public instance overload whose parameters are exactly (string, string,
            // List<string>, bool), which matches the order of invokeArgs.
            MethodInfo methodInfo = dllUIClass.GetMethod(method, new Type[] { typeof(string), typeof(string), typeof(List<string>), typeof(bool) });
            if (methodInfo == null)
            {
                throw new System.Exception("Error CommonLic2.");
            }

            // Activator.CreateInstance needs a public parameterless constructor on CommonLic;
            // GetLicense is then invoked on that new instance and its result is unboxed to bool.
            object dialogObj = Activator.CreateInstance(dllUIClass);
            bRST = (bool)methodInfo.Invoke(dialogObj, invokeArgs);
            // Stores the verdict on the History entry, so a failed check is retried next time
            // while a success short-circuits later calls.
            item.IsLicensed = bRST;
            return bRST;
        }

        /// <summary>
        /// Gives the folder of the running assembly; the license files and extra libraries are
        /// looked up there.
        /// </summary>
        private string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string physicalpath = Uri.UnescapeDataString(uri.Path);
                return System.IO.Path.GetDirectoryName(physicalpath);
            }
        }

        /// <summary>
        /// Static copy of the AssemblyDirectory logic, so the static Register method can find the
        /// same folder without an instance.
        /// </summary>
        private static string GetAssemblyDir()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string physicalpath = Uri.UnescapeDataString(uri.Path);
            return System.IO.Path.GetDirectoryName(physicalpath);
        }

        /// <summary>
        /// Mode 0 and mode 1 return a descriptive string built from the product name; mode 2
        /// returns the dash-joined pair of constant file names; any other mode, or an unmatched
        /// name in modes 0 and 1, returns "Valtevia.ClientCommon.dll".
        /// </summary>
        private string GetDllName(string appName, int mode = 0)
        {
            string appDLL = "Omni_000000.dll";
            string revitDLL = "Omni_100000.dll";
            string clientCommonDLL = "Valtevia.ClientCommon.dll";
            string dllStr = "ACAD_000000.dll";

            // Each recognized product name selects its own six-digit code in the formatted text; a
            // name not listed falls to default and keeps the initial value.
            if (mode == 0)
            {
                switch (appName)
                {
                    case "cad-std":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000001", revitDLL);
                        break;
                    case "cad-pro":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000002", revitDLL);
                        break;
                    case "cad-ult":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000003", revitDLL);
                        break;
                    case "cad-mf":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000004", revitDLL);
                        break;
                    case "cad-hv":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000005", revitDLL);
                        break;
                    case "cad-mep":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000006", revitDLL);
                        break;
                    case "cad-mfe":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000007", revitDLL);
                        break;
                    case "cad-or":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000008", revitDLL);
                        break;
                    case "cad-map":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000009", revitDLL);
                        break;
                    case "cad-ma":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000010", revitDLL);
                        break;
                    case "cad-mp":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000011", revitDLL);
                        break;
                    case "cad-tpl":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000012", revitDLL);
                        break;
                    case "cad-arc-std":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000013", revitDLL);
                        break;
                    case "cad-arc-pro":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000014", revitDLL);
                        break;
                    case "cad-arc-mf":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000015", revitDLL);
                        break;
                    case "cad-arc-hv":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000016", revitDLL);
                        break;
                    case "cad-arc-mep":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000017", revitDLL);
                        break;
                    case "cad-arc-or":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000018", revitDLL);
                        break;
                    case "cad-arc-map":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000019", revitDLL);
                        break;
                    case "cad-arc-ma":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000020", revitDLL);
                        break;
                    case "cad-arc-tpl":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000021", revitDLL);
                        break;
                    case "cad-arc-mfe":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000022", revitDLL);
                        break;
                    case "cad-arc-mp":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000023", revitDLL);
                        break;
                    default:
                        break;
                }
            }
            else if (mode == 1)
            {
                // The same product names are recognized here, but each one maps to the code
                // "000000".
                switch (appName)
                {
                    case "cad-std":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-pro":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-ult":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-mf":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-hv":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-mep":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-mfe":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-or":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-map":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-ma":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-mp":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-tpl":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-arc-std":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-arc-pro":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-arc-mf":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-arc-hv":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-arc-mep":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-arc-or":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-arc-map":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-arc-ma":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-arc-tpl":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-arc-mfe":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    case "cad-arc-mp":
                        clientCommonDLL = string.Format("{0} - the user called {1}, will use dll {2}", appDLL, "000000", revitDLL);
                        break;
                    default:
                        break;
                }
            }
            else if (mode == 2)
            {
                // Yields "ACAD_000000.dll - Omni_100000.dll", the name GetLicenseByDll joins to
                // the assembly folder.
                clientCommonDLL = string.Format("{0} - {1}", dllStr, revitDLL);
            }
            return clientCommonDLL;
        }

        /// <summary>
        /// Called first by every LISP entry point; a failure is only printed, so the license check
        /// still runs afterwards.
        /// </summary>
        private void RegisterAdditionalLibraries()
        {
            try
            {
                // The file name is resolved against the assembly folder by Register.
                Register("AcMPolygonObj27.arx");
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Print(ex.Message);
            }
            catch (System.Exception ex)
            {
                Print(ex.Message);
            }
        }

        /// <summary>
        /// Any exception from the load is swallowed, so a missing or unloadable file returns
        /// quietly without a message.
        /// </summary>
        public static void Register(string assemblyName)
        {
            try
            {
                // The name is joined to the folder with a literal backslash, so the path is built
                // in Windows form.
                System.Reflection.Assembly.LoadFile(GetAssemblyDir() + @"\" + assemblyName);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Writes one line to the command line of the active drawing; with no open document the
        /// message is dropped.
        /// </summary>
        private void Print(string str)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Without a document there is no Editor to write to, so returning early avoids a null
            // dereference.
            if (null == doc)
            {
                return;
            }
            Editor ed = doc.Editor;
            ed.WriteMessage(str + Environment.NewLine);
        }

        /// <summary>
        /// 检查应用程序名称是否属于同一个应用程序包
        /// </summary>
        /// <param name="appName">AppName</param>
        /// <param name="appVer">AppVer</param>
        /// <returns>应用程序所属的包名，不属于任何已授权的包则返回空.</returns>
        private string UpdateAppNameByAppPackageName(string appName, string appVer)
        {
            // Returns the package name when a matching license file is found and the app belongs
            // to that package, or an empty string so that callers keep the original name.
            string packageToken = TryGetPackageNameByLicFile(appName, appVer);

            return packageToken;
        }

        /// <summary>
        /// 检查AppName是否属于指定的App Package Name
        /// </summary>
        /// <param name="appName">AppName</param>
        /// <param name="appVer">AppVer</param>
        /// <returns>PackageName</returns>
        private string TryGetPackageNameByLicFile(string appName, string appVer)
        {
            // 默认返回空
            string packageToken = string.Empty;
            
            // The four package names come from shared constants and are checked in this fixed
            // order.
            string packageName1 = CommonVariables.ClientMapPackageName1;
            string packageName2 = CommonVariables.ClientMapPackageName2;
            string packageName3 = CommonVariables.ClientMapPackageName3;
            string packageName4 = CommonVariables.ClientMapPackageName4;

            // 授权文件加后缀
            string licFilePackageName1 = string.Format("{0}.{1}.lic", packageName1, appVer);
            string licFilePackageName2 = string.Format("{0}.{1}.lic", packageName2, appVer);
            string licFilePackageName3 = string.Format("{0}.{1}.lic", packageName3, appVer);
            string licFilePackageName4 = string.Format("{0}.{1}.lic", packageName4, appVer);

            // Only the first license file found decides the result: if package 1's file exists but
            // the app is not in package 1, the result is empty and packages 2 to 4 are not tried.
            // Example: with version "20", the file looked for is "<package1>.20.lic".
            if (IsLicFileExist(licFilePackageName1))
            {
                return IsPartOfPackage(appName, packageName1);
            }
            else if (IsLicFileExist(licFilePackageName2))
            {
                return IsPartOfPackage(appName, packageName2);
            }
            else if (IsLicFileExist(licFilePackageName3))
            {
                return IsPartOfPackage(appName, packageName3);
            }
            else if (IsLicFileExist(licFilePackageName4))
            {
                // Package 4's file alone is enough; its name is returned without checking the app
                // against a list.
                return packageName4;
            }

            return packageToken;
        }

        /// <summary>
        /// Returns packageName when appName is one of the names listed for that package, otherwise
        /// an empty string.
        /// </summary>
        private string IsPartOfPackage(string appName, string packageName)
        {
            // 默认返回空
            string packageToken = string.Empty;

            if (packageName == Valtevia.ClientCommon.CommonVariables.ClientMapPackageName1)
            {
                // Package 1 accepts only the standard CAD app-name variants.
                if (appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandard || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardAcad2010 || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardAcad2011 || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardAutoApp || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardLT)
                {
                    return packageName;
                }
            }
            else if (packageName == Valtevia.ClientCommon.CommonVariables.ClientMapPackageName2)
            {
                // Package 2 accepts the standard variants plus the professional variants.
                if (appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandard || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardAcad2010 || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardAcad2011 || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardAutoApp || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardLT || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADProfessional || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADProfessionalAcad2010 || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADProfessionalAcad2011 || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADProfessionalAuto || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADProfessionalAutoApp)
                {
                    return packageName;
                }
            }
            else if (packageName == Valtevia.ClientCommon.CommonVariables.ClientMapPackageName3)
            {
                // Package 3 accepts the standard variants plus the architecture, electrical, map
                // and mechanical names.
                if (appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandard || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardAcad2010 || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardAcad2011 || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardAutoApp || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADStandardLT || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADArchitecture || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADArchitecturePlus || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADElectrical || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADMap || appName == Valtevia.ClientCommon.CommonVariables.ClientAppNameCADMechanical)
                {
                    return packageName;
                }
            }
            else if (packageName == Valtevia.ClientCommon.CommonVariables.ClientMapPackageName4)
            {
                // Package 4 accepts any app name.
                packageToken = packageName;
            }

            return packageToken;
        }

        private bool IsLicFileExist(string licFileName)
        {
            // The license file must sit in the same folder as this assembly; only the file's
            // existence is checked, not its contents.
            FileInfo fileInfo = new FileInfo(System.IO.Path.Combine(AssemblyDirectory, licFileName));
            if (fileInfo.Exists)
            {
                return true;
            }
            return false;
        }
    }
}
