/*
 * Builds a Civil 3D TIN surface from up to three text files named in the view model's settings.
 * The file at RegFilePath is rewritten as a .pts point file. The file at DisFilePath is split into
 * breaklines, written to a .drw file, and into negative-class groups that are drawn as 3D
 * polylines. The file at BouFilePath becomes a 3D polyline used as the outer boundary.
 * SetDisAndRegToSurfaceData runs the whole process in one transaction: it erases any surface with
 * the same name, creates the new one, attaches each converted file, rebuilds it and can zoom to
 * it. Parse errors are logged and rethrown with the file name and row number.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using SyroVel.PL.Models.DisAndRegToSurface;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SyroVel.C3DData.BL
{
    public class DisAndRegToSurfaceBL
    {
        /// <summary>
        /// Only Settings is read from the view model, and it is read again at each step rather than
        /// copied.
        /// </summary>
        private DisAndRegToSurfaceVM _vm;
        private readonly ILogService _logSrv = App.GetService<ILogService>();
        private readonly IC3DDataAccess _c3dSrv = App.GetService<IC3DDataAccess>();
        public DisAndRegToSurfaceBL(DisAndRegToSurfaceVM vm)
        {
            _vm = vm;
        }
        public void SetDisAndRegToSurfaceData()
        {
            using Transaction transaction = _c3dSrv.StartTransaction(out bool isNewTransaction);

            //1. если по одному и тому же пути уже создана поверхность, то удаляем ее
            RemoveSurfaceIfExists(_vm.Settings);

            // The point file format is looked up by name in the working database; AddPointFile
            // uses it to read the .pts rows that ConvertRegFile writes.
            PointFileFormat p2200 = PointFileFormatCollection.GetPointFileFormats(HostApplicationServices.WorkingDatabase)["pfpoint2200"];

            //3. инициализируем заготовку новой поверхности
            TinSurface ts = InitSurface(_vm.Settings);

            //Если выбран экспорт опорно-осадочных профилей в поверхность
            if (_vm.Settings.IsRegFile)
            {
                //2. конвертируем файл опорника в pts стандарт и сохраняем по одному пути с ним
                string pointsFile = ConvertRegFile(_vm.Settings);

                //4. задаем источник поверхности - pts файл
                ts.PointFilesDefinition.AddPointFile(pointsFile, p2200);

            }

            //Если выбран экспорт дисциплинарного порфиля в поверхность
            if (_vm.Settings.IsDisFile)
            {
                //конвертируем файл дисциплины в drw стандарт и сохраняем по одному пути с ним
                List<List<mPoint3D>> negativeDisLines = new List<List<mPoint3D>>();
                // A single pass fills both outputs: the returned .drw path holds the
                // non-negative-class lines, and negativeDisLines, passed by ref, receives the
                // negative-class groups.
                string breaklinesFile = ConvertDisFile(ref negativeDisLines, _vm.Settings);

                //задаем источник поверхности - drw файл
                ts.BreaklinesDefinition.AddBreaklinesFromFile(breaklinesFile);

                // These groups become separate 3D polylines in the drawing and are not added to
                // the surface definition.
                _polyFromNegativeDis(negativeDisLines);

            }

            //Если выбран файл контура поверхности
            if (_vm.Settings.IsBouFile)
            {
                ObjectId newPolyId = ObjectId.Null;
                // Every line of the boundary file must parse, otherwise the exception stops the
                // whole run before Rebuild.
                Point3dCollection pts = ConvertedBouFile(_vm.Settings);
                // A polyline needs at least two vertices, so with zero or one parsed point no
                // boundary is added.
                if (pts.Count > 1)
                {
                    newPolyId = _c3dSrv.Create3DPoly(pts);
                }

                //если полилиния нарисовалась в чертеже - задаем контур по ней
                if (newPolyId != ObjectId.Null)
                {
                    ObjectIdCollection oIds = new ObjectIdCollection { newPolyId };
                    // Adds the polyline as an Outer boundary with a mid-ordinate distance of 0.01,
                    // and passes true for the non-destructive breakline flag.
                    ts.BoundariesDefinition.AddBoundaries(oIds, 0.01, Autodesk.Civil.SurfaceBoundaryType.Outer, true);
                }
            }

            //определяем рефреш планов
            ts.Rebuild();


            //зум в :(
            if (_vm.Settings.IsZoomToTargetSurface)
            {
                // The extents are read after Rebuild, so they include the points and breaklines
                // that were just added.
                Extents3d ext = ts.GeometricExtents;
                _c3dSrv.Zoom(ext.MinPoint, ext.MaxPoint, new Point3d(), 1);
            }

            // The method commits only a transaction it started itself; when it joined an outer
            // transaction, committing is left to that caller.
            if (isNewTransaction)
            {
                transaction.Commit();
            }
        }

        /// <summary>
        /// This opens its own nested transaction when called inside one, and always commits it so
        /// that the erase is kept in the enclosing transaction.
        /// </summary>
        private void RemoveSurfaceIfExists(DisAndRegToSurfaceSettingsM settings)
        {
            using Transaction transaction = _c3dSrv.StartTransaction(out _, true);

            //если есть поверхность с точно таким же именем - удалим ее
            Autodesk.Civil.DatabaseServices.Surface delSurface = _c3dSrv.OpenSurface(settings.SurfaceName, OpenMode.ForWrite);
            // When no surface has that name, nothing is erased and the nested transaction still
            // commits.
            if (delSurface != null)
            {
                delSurface.Erase();
            }

            transaction.Commit();
        }

        /// <summary>
        /// Takes the default surface style name from the Civil surface settings, resolves it
        /// through the document's style collection, then creates the surface and opens it for write
        /// under the name from the settings.
        /// </summary>
        private  TinSurface InitSurface(DisAndRegToSurfaceSettingsM settings)
        {
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            SettingsSurface settingsSurface = _c3dSrv.GetCivilSurfaceSettings();
            ObjectId styleId = civilDoc.Styles.SurfaceStyles[settingsSurface.Styles.Surface.Value.ToString()];
            TinSurface ts = TinSurface.Create(HostApplicationServices.WorkingDatabase, settings.SurfaceName).GetObject(OpenMode.ForWrite) as TinSurface;
            ts.StyleId = styleId;
            // This is set before SetDisAndRegToSurfaceData adds the breakline file to the same
            // surface.
            ts.BuildOptions.NeedConvertBreaklines = true;
            ts.Description = "Surface create with Co3dTools";

            return ts;
        }

        /// <summary>
        /// Produces one CSV row per non-empty input line in the form "number,a,b,c" and returns the
        /// path of the .pts file written next to the source.
        /// </summary>
        private string ConvertRegFile(DisAndRegToSurfaceSettingsM settings)
        {
            string regFile = settings.RegFilePath;

            if (!PathUtils.IsFileExist(regFile))
            {
                throw new Exception("Файл опорника: " + settings.RegFilePath + " не найден");
            }

            StringBuilder sb = new StringBuilder();
            // The counter advances on every line, empty ones included, so each point number equals
            // its source row: if row 3 is empty, the next point is numbered 4.
            long rowCount = 0;

            using (FileStream fs = File.Open(regFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BufferedStream bs = new BufferedStream(fs))
            using (StreamReader sr = new StreamReader(bs))
            {
                string? line;
                try
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        rowCount++;

                        if (!String.IsNullOrEmpty(line))
                        {
                            double num = 0;
                            double y = 0;
                            double z = 0;

                            // The return value of the parse is ignored, so the row is written with
                            // whatever values the out parameters hold.
                            _c3dSrv.TryParsRegImport(line, out num, out y, out z);

                            // Invariant culture keeps '.' as the decimal separator, so commas in
                            // the output only ever separate fields.
                            string numStr = num.ToString(CultureInfo.InvariantCulture);
                            string yStr = y.ToString(CultureInfo.InvariantCulture);
                            string zStr = z.ToString(CultureInfo.InvariantCulture);

                            sb.Append($"{rowCount},{numStr},{yStr},{zStr}{Environment.NewLine}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logSrv.Err($"При обработке файла {regFile}, строка {rowCount}: {ex.Message}");
                    throw new Exception($"При обработке файла {regFile}, строка {rowCount}: {ex.Message}");
                }
            }

            // Doubled backslashes in the joined path are collapsed into single ones, keeping a leading UNC prefix.
            string regPointFileName = regFile + ".pts";
            regPointFileName = (regPointFileName.StartsWith(@"\\") ? @"\" : "") + regPointFileName.Replace(@"\\", @"\");

            try
            {
                // This constructor creates the file or overwrites an existing one, so a rerun
                // replaces the previous .pts output.
                using (StreamWriter sw = new StreamWriter(regPointFileName))
                {
                    sw.Write(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                _logSrv.Err($"При записи файла {regPointFileName}: {ex.Message}");
                throw new Exception("При записи файла " + regPointFileName + " возникли проблемы");
            }

            return regPointFileName;
        }
        /// <summary>
        /// Reads fixed-width records, groups consecutive records that share a class name, writes
        /// the non-negative groups as breaklines to a .drw file, and appends the negative groups to
        /// negativeLines.
        /// </summary>
        private string ConvertDisFile(ref List<List<mPoint3D>> negativeLines, DisAndRegToSurfaceSettingsM settings)
        {
            string disFile = settings.DisFilePath;
            string disDrwFile = string.Empty;
            StringBuilder sb = new StringBuilder();

            if (!PathUtils.IsFileExist(disFile))
            {
                throw new Exception("Файл дисциплинарного профиля: " + disFile + " не найден");
            }

            long rowCount = 0;
            // This starting name only needs to differ from real names so that the first record
            // opens a new group; the name itself parses as class 0.
            string currentLineClassName = "IL000000000000M";

            using (FileStream fs = File.Open(disFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BufferedStream bs = new BufferedStream(fs))
            using (StreamReader sr = new StreamReader(bs))
            {
                try
                {
                    string? line;
                    // Collects the points of the breakline currently being built; AddLineToOutput
                    // flushes the list and replaces it.
                    List<mPoint3D> linePoints = new List<mPoint3D>();

                    while ((line = sr.ReadLine()) != null)
                    {
                        rowCount++;
                        if (String.IsNullOrWhiteSpace(line))
                        {
                            continue;
                        }

                        double xx = 0;
                        double yy = 0;
                        double zz = 0;
                        string? nn;
                        // Worked layouts: in a 45-character line the first 10 characters are
                        // skipped, X, Y and Z are read from columns 10, 20 and 30, and the class
                        // name is characters 40-44. A line of 40 characters or fewer takes X, Y
                        // and Z from columns 0, 10 and 20 and the class name from column 30. Lines
                        // shorter than 30 characters throw and are reported with their row.
                        if (line.Length > 40)
                        {
                            xx = double.Parse(line.Substring(10, 10));
                            yy = double.Parse(line.Substring(20, 10));
                            zz = double.Parse(line.Substring(30, 10));
                            nn = line.Substring(40, line.Length - 40);
                        }
                        else
                        {
                            xx = double.Parse(line.Substring(0, 10));
                            yy = double.Parse(line.Substring(10, 10));
                            zz = double.Parse(line.Substring(20, 10));
                            nn = line.Substring(30, line.Length - 30);
                        }

                        // Examples: "12" gives 12, "-3" gives -3, "1A" fails as a double and gives
                        // 26 as hex, and "FFFFFFFF" gives -1 as a hex Int32, which makes it
                        // negative.
                        double curLineClass;

                        //у ЦММ есть нюанс: класс линии может быть написан только цифрами, что приводи к ошибке ToDouble, нужно делать конвертацию в radix 16
                        //пробуем распарсить имя класса линии как число
                        if (!double.TryParse(nn, out curLineClass))
                        {
                            try
                            {
                                // If the hex parse also fails, curLineClass keeps the 0 left by
                                // the failed double.TryParse, so an unreadable name is treated as
                                // a non-negative class.
                                if (Int32.TryParse(nn, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int hexClassValue))
                                {
                                    curLineClass = System.Convert.ToInt32(nn, 16);
                                }
                            }
                            catch
                            {
                                // This only logs a warning; the record is still processed with the
                                // class value it already has.
                                _logSrv.Wrn($"Не могу распознать класс линии: {nn}");
                            }
                        }
                        //Если класс линии больше 0
                        if (curLineClass >= 0)
                        {
                            // Names are compared case-insensitively, so "il1" and "IL1" continue
                            // the same group.
                            if (String.Compare(nn, currentLineClassName, ignoreCase: true) != 0)
                            {
                                currentLineClassName = nn;

                                //если текущая линия стала другой, то значит мы встретили новую линию. следовательно надо записать прошлую дистрибуцию в выходной файл и начать новую
                                if (linePoints.Count() > 0)
                                {
                                    // A change of name closes the previous group first, so the new
                                    // point starts a fresh breakline.
                                    AddLineToOutput(ref sb, ref linePoints, settings);
                                }

                                AddPointToCurrentLine(ref linePoints, new mPoint3D() { X = xx, Y = yy, Z = zz });
                            }
                            else
                            {
                                //если линия та же - то просто добавляем точку
                                AddPointToCurrentLine(ref linePoints, new mPoint3D() { X = xx, Y = yy, Z = zz });
                            }
                        }
                        //если класс линии отрицательный - то это не линия, а полилиния, которая является грубым контуром, из нее надо сделать 3ДПоли
                        else
                        {
                            // currentLineClassName is shared with the non-negative branch. A
                            // negative record between two runs of one breakline name splits that
                            // name into two separate breaklines.
                            if (String.Compare(nn, currentLineClassName, ignoreCase: true) != 0)
                            {
                                currentLineClassName = nn;

                                // A new negative name always adds a new list, so Last() in the
                                // other branch always finds the group being extended.
                                negativeLines.Add(new List<mPoint3D>() { new mPoint3D() { X = xx, Y = yy, Z = zz } });
                            }
                            else
                            {
                                List <mPoint3D> ? ptss = negativeLines.Last();
                                if (ptss != null)
                                {
                                    ptss.Add(new mPoint3D() { X = xx, Y = yy, Z = zz });
                                }
                            }
                        }
                    }

                    // The final group has no following name change to trigger a flush, so it is
                    // written here.
                    if (linePoints.Count() > 0)
                    {
                        AddLineToOutput(ref sb, ref linePoints, settings);
                    }
                }
                catch (Exception ex)
                {
                    _logSrv.Err($"При обработке файла {disFile}, строка {rowCount}: {ex.Message}");
                    throw new Exception($"При обработке файла {disFile}, строка {rowCount}: {ex.Message}");
                }
            }

            //чтение файла дисциплины закончили. пишем drw файл
            disDrwFile = disFile + ".drw";
            // Example: "\\srv\\d.txt.drw" collapses to "\srv\d.txt.drw", and the prefix restores
            // "\\srv\d.txt.drw".
            disDrwFile = (disDrwFile.StartsWith(@"\\") ? @"\" : "") + disDrwFile.Replace(@"\\", @"\");

            try
            {
                using (StreamWriter sw = new StreamWriter(disDrwFile))
                {
                    sw.Write(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                _logSrv.Err($"При записи файла {disDrwFile}: {ex.Message}");
                throw new Exception("При записи файла " + disDrwFile + " возникли проблемы");
            }

            return disDrwFile;
        }

        /// <summary>
        /// Each group becomes one 3D polyline in the order it was read; a single-point group is
        /// passed on as it is.
        /// </summary>
        private void _polyFromNegativeDis(List<List<mPoint3D>> negativeLines)
        {
            if (negativeLines.Count() > 0)
            {
                //рисуем полилинии
                foreach (List<mPoint3D> l in negativeLines)
                {
                    Point3dCollection plCollection = new Point3dCollection();
                    foreach (mPoint3D p in l)
                    {
                        Point3d p3d = new Point3d(p.X, p.Y, p.Z);
                        plCollection.Add(p3d);
                    }
                    _c3dSrv.Create3DPoly(plCollection, "Создание контуров из отрицательных линий ДП");
                }
            }
        }

        /// <summary>
        /// Reads every line as a fixed-width record: X from column 11, Y from column 21 and a
        /// 5-character Z from column 35.
        /// </summary>
        private Point3dCollection ConvertedBouFile(DisAndRegToSurfaceSettingsM settings)
        {
            string bouFile = settings.BouFilePath;
            Point3dCollection pts = new Point3dCollection();

            if (!PathUtils.IsFileExist(bouFile))
            {
                throw new Exception("Файл дисциплинарного профиля: " + bouFile + " не найден");
            }

            long rowCount = 0;

            using (FileStream fs = File.Open(bouFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BufferedStream bs = new BufferedStream(fs))
            using (StreamReader sr = new StreamReader(bs))
            {
                try
                {
                    string? line;

                    // Empty lines are not skipped. Any line shorter than 43 characters makes
                    // Substring throw, and the catch reports it with its row number.
                    while ((line = sr.ReadLine()) != null)
                    {
                        rowCount++;

                        // double.Parse uses the current culture, so the decimal separator in the
                        // file has to match it.
                        double x = double.Parse(line.Substring(11, 10));
                        double y = double.Parse(line.Substring(21, 10));
                        double z = double.Parse(line.Substring(35, 5));
                        string s = line.Substring(40, 3);

                        Point3d pt = new Point3d(x, y, z);
                        pts.Add(pt);
                    }
                }
                catch (Exception ex)
                {
                    _logSrv.Err($"При обработке файла {bouFile}, строка {rowCount}: {ex.Message}");
                    throw new Exception($"При обработке файла {bouFile}, строка {rowCount}: {ex.Message}");
                }
            }

            return pts;

        }

        /// <summary>
        /// Writes one group to the output. The first point is prefixed with its index 0 and each
        /// following point starts with a bare comma. Coordinates use 14 decimals in invariant
        /// culture.
        /// </summary>
        private void AddLineToOutput(ref StringBuilder sb, ref List<mPoint3D> linePoints, DisAndRegToSurfaceSettingsM settings)
        {
            if (settings.IsMaximinTriangleLength)
            {
                // The list is replaced with the result of MathUtils.InterpolateSetOfPoints using
                // the configured length before any point is written.
                linePoints = MathUtils.InterpolateSetOfPoints(linePoints, settings.MaximinTriangleLength);
            }
            for (int i = 0; i < linePoints.Count(); i++)
            {
                mPoint3D lpt = linePoints.ElementAt(i);
                if (i == 0)
                {
                    sb.Append(FormattableString.Invariant($"{i},{lpt.X:F14},{lpt.Y:F14},{lpt.Z:F14}{Environment.NewLine}"));
                }
                else
                {
                    sb.Append(FormattableString.Invariant($",{lpt.X:F14},{lpt.Y:F14},{lpt.Z:F14}{Environment.NewLine}"));
                }
            }

            // The list is passed by ref, so the caller's variable now points to an empty list.
            // Without this, later points would be appended to the group that was already written
            // and written again.
            linePoints = new List<mPoint3D>();
        }

        /// <summary>
        /// The list is passed by ref only to match AddLineToOutput; the method only appends to it.
        /// </summary>
        private void AddPointToCurrentLine(ref List<mPoint3D> linePoints, mPoint3D point)
        {
            linePoints.Add(point);
        }

    }
}
