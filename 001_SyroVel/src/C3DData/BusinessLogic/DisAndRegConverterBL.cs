/*
 * Converts survey point files into plain text files for Civil 3D: a .reg file becomes a numbered
 * "n, x, y, z" text file, and a fixed-width .dis file becomes a .flt file of point groups.
 * SetDisAndRegToSurfaceData reads the view model's settings and runs either conversion or both.
 * Each conversion reads the whole input into a StringBuilder and only then writes the output file,
 * so a read error leaves the output file untouched. In the .dis path, consecutive lines with the
 * same profile symbol are collected into one list. ResizeAndRewriteFlt appends that list to the
 * buffer and hands back an empty list each time the symbol changes and at end of file. Read and
 * write failures are logged and rethrown with the file path and the line reached.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Models.DisAndRegConverter;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;

namespace SyroVel.C3DData.BusinessLogic
{
    /// <summary>
    /// Keeps the view model whose Settings supply every path and flag; the log and data-access
    /// services are taken from the application's service locator when the instance is built.
    /// </summary>
    public class DisAndRegConverterBL
    {
        private DisAndRegConverterVM _vm;
        private readonly ILogService _logService = App.GetService<ILogService>();
        private readonly IC3DDataAccess _civ3dService = App.GetService<IC3DDataAccess>();

        public DisAndRegConverterBL(DisAndRegConverterVM vm)
        {
            _vm = vm;
        }

        /// <summary>
        /// Each conversion runs only when both its input flag and its output flag are set. With all
        /// four set, the .reg conversion runs first, and an exception from it stops the .dis
        /// conversion. The paths the conversions return are not used here.
        /// </summary>
        public void SetDisAndRegToSurfaceData()
        {
            using Transaction tr = _civ3dService.StartTransaction(out _, virtualTransaction: false);

            PointFileFormat pff = PointFileFormatCollection
                .GetPointFileFormats(HostApplicationServices.WorkingDatabase)["XYZ"];

            if (_vm.Settings.IsRegFile & _vm.Settings.IsTxtFile)
            {
                ConvertRegToTxt(_vm.Settings);
            }
            if(_vm.Settings.IsDisFile & _vm.Settings.IsFltFile)
            {
                List<List<mPoint3D>> profileList = new();
                // profileList receives the points of profiles whose symbol is negative and exists
                // only for this call.
                ConvertDisToFlt(ref profileList, _vm.Settings);
            }
        }

        #region Методы

        /// <summary>
        /// Метод конвертирует файлы *.reg в Civil 3d текстовый файл
        /// </summary>
        private string ConvertRegToTxt(DisAndRegConverterM vm)
        {
            string regFilePath = vm.RegFilePath;

            // Checked before opening, so a missing file fails with a message naming the path
            // rather than with the exception File.Open would throw.
            if (!PathUtils.IsFileExistOnPath(path: regFilePath)) { throw new Exception("Файл " + vm.RegFilePath + " не существует!"); }

            // Инициализация переменных
            StringBuilder sb = new();
            // lineCount counts every physical line, blank ones included, so it both numbers the
            // output points and locates the failing line in the error message.
            long lineCount = 0;

            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            using (var fileStream = File.Open(regFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var bufferedStream = new BufferedStream(fileStream))
            using (var streamReader = new StreamReader(bufferedStream))
            {
                try
                {
                    string? line;

                    while ((line = streamReader.ReadLine()) != null)
                    {
                        lineCount++;
                        if (!String.IsNullOrEmpty(line))
                        {
                            double x = 0;
                            double y = 0;
                            double z = 0;

                            _civ3dService.TryParsRegImport(line, out x, out y, out z);

                            // The invariant culture keeps the decimal separator a dot regardless
                            // of the system locale.
                            string x_to_string = x.ToString(CultureInfo.InvariantCulture);
                            string y_to_string = y.ToString(CultureInfo.InvariantCulture);
                            string z_to_string = z.ToString(CultureInfo.InvariantCulture);

                            // The point number is the line number, not a running count of points:
                            // if the second line is blank, the third line is written as point 3
                            // and there is no point 2.
                            sb.Append($"{lineCount}, {x_to_string}, {y_to_string}, {z_to_string}{Environment.NewLine}");
                        }
                    }
                }
                catch (Exception e)
                {
                    // The message records the line reached when parsing failed. The error is then
                    // thrown again as a new plain Exception, so callers get the message but not
                    // the original exception type.
                    _logService.Err($"!!ОШИБКА!! Метод \"selnevel.PRISC3D.BL.SurfaceBL.CreateFileSurfaceFromBORProfile(string filePath)\" - при работе с файлом \"{regFilePath}\", обнаружена ошибка на номере строки {lineCount}. Код ошибки: {e.Message}.");
                    throw new Exception($"!!ОШИБКА!! Метод \"selnevel.PRISC3D.BL.SurfaceBL.CreateFileSurfaceFromBORProfile(string filePath)\" - при работе с файлом \"{regFilePath}\", обнаружена ошибка на номере строки {lineCount}. Код ошибки: {e.Message}.");
                }
            }

            string txtFilePath = vm.TxtFilePath;

            #region запись отредактированных поверхностей в новый файл с расширением *.txt
            try
            {
                // StreamWriter creates the file or overwrites an existing one; this runs only
                // after the whole input was read without error.
                using (StreamWriter sw = new(txtFilePath))
                {
                    sw.Write(sb.ToString());
                }
            }
            catch (Exception e)
            {
                _logService.Err($"!!ОШИБКА!! Метод \"selnevel.PRISC3D.BL.SurfaceBL.CreateFileSurfaceFromBORProfile(string filePath)\" - при выполнении записи в файл \"{txtFilePath}\", обнаружена следующая ошибка: {e.Message}.");
                throw new Exception($"Метод \"selnevel.PRISC3D.BL.SurfaceBL.CreateFileSurfaceFromBORProfile(string filePath)\" - при выполнении записи в файл \"{txtFilePath}\", обнаружена следующая ошибка: {e.Message}.");
            }
            #endregion

            return txtFilePath;
        }

        /// <summary>
        /// Reads a fixed-width .dis file line by line and groups consecutive points by the text
        /// after the coordinates. Groups with a non-negative symbol are written to the .flt file,
        /// and groups with a negative symbol are added to profileList instead.
        /// </summary>
        private string ConvertDisToFlt(ref List<List<mPoint3D>> profileList, DisAndRegConverterM vm)
        {
            string disFilePath = vm.DisFilePath;

            string errorFilePath = string.Empty;

            // Инициализация переменных
            StringBuilder sb = new();

            if (!PathUtils.IsFileExistOnPath(path: disFilePath)) { throw new Exception("Файл " + disFilePath + " не существует!!!"); }

            #region открываем файл для чтения

            // Инициализация переменных
            long lineCount = 0;
            // garbageHashTag holds the previous line's symbol. Starting it at "#" makes the first
            // line open a new profile, unless that line's own symbol is "#".
            string garbageHashTag = "#";

            using (var fileStream = File.Open(disFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var bufferedStream = new BufferedStream(fileStream))
            using (var streamReader = new StreamReader(bufferedStream))
            {
                try
                {
                    string? line;
                    // Holds the points of the profile being read. ResizeAndRewriteFlt swaps in a
                    // new empty list through ref each time a profile is flushed.
                    List<mPoint3D>? currentProfilePointsList = new List<mPoint3D>();

                    while ((line = streamReader.ReadLine()) != null)
                    {
                        lineCount++;
                        // Blank lines are skipped but have already been counted, so reported line
                        // numbers match the file.
                        if (string.IsNullOrWhiteSpace(line))
                        {
                            continue;
                        }
                        double x = 0;
                        double y = 0;
                        double z = 0;

                        string profileSymbol = string.Empty;

                        // Fields are 10 characters wide. A line longer than 40 characters has a
                        // leading 10-character field before X, Y and Z, and its symbol starts at
                        // column 40. A line of 40 characters or fewer starts with X, and its
                        // symbol starts at column 30. A line shorter than 30 characters makes
                        // Substring throw, which the catch below reports with its line number.
                        if (line.Length > 40)
                        {
                            // The leading field is parsed and its value discarded.
                            _ = double.TryParse(line.Substring(0, 10), out _);
                            x = double.Parse(line.Substring(10, 10));
                            y = double.Parse(line.Substring(20, 10));
                            z = double.Parse(line.Substring(30, 10));
                            profileSymbol = line.Substring(40, line.Length - 40);
                        }
                        else
                        {
                            x = double.Parse(line.Substring(0, 10));
                            y = double.Parse(line.Substring(10, 10));
                            z = double.Parse(line.Substring(20, 10));
                            profileSymbol = line.Substring(30, line.Length - 30);
                        }

                        #region работаем с символом профиля

                        // The symbol is read as a decimal number first, then as hexadecimal, so
                        // "1A" gives 26. A symbol that fits neither, such as "AB-1", leaves
                        // profileNumber at 0 from the failed TryParse and is treated as a
                        // non-negative profile.
                        if (!double.TryParse(profileSymbol, out double profileNumber))
                        {
                            try
                            {
                                if (int.TryParse(profileSymbol, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _) == true)
                                {
                                    profileNumber = Convert.ToInt32(profileSymbol, 16);
                                }
                            }
                            catch
                            {
                                _logService.Wrn("Метод Headerlvorm collectProfiles(string[] str) - преобразование числа https://ru.stackoverflow.com/questions/270930/hex-%D0%B8-int-%D0%BF%D1%80%D0%B5%D0%BE%D0%B1%D1%80%D0%B0%D0%B7%D0%BE%D0%B2%D0%B0%D1%82%D0%B5%D0%BB%D0%B8 " + profileSymbol);
                            }
                        }

                        #endregion

                        // Non-negative symbols go to the .flt output, and the comparison ignores
                        // case, so "a1" after "A1" continues the same profile. When the symbol
                        // changes, the finished profile is written before the new point starts the
                        // next one. For example, symbols 1, 1, 2 write the first two points as one
                        // group and keep the third for the next flush.
                        if (profileNumber >= 0)
                        {
                            if (string.Compare(profileSymbol, garbageHashTag, true) != 0)
                            {
                                garbageHashTag = profileSymbol;

                                if (currentProfilePointsList.Count() > 0)
                                {
                                    ResizeAndRewriteFlt(ref sb, ref currentProfilePointsList, vm: vm);
                                }

                                AddPointTo(currentProfilePointsList: currentProfilePointsList,
                                    targetPoint: new mPoint3D()
                                    {
                                        X = x,
                                        Y = y,
                                        Z = z
                                    });
                            }
                            else
                            {
                                AddPointTo(currentProfilePointsList: currentProfilePointsList,
                                    targetPoint: new mPoint3D()
                                    {
                                        X = x,
                                        Y = y,
                                        Z = z
                                    });
                            }
                        }
                        else if (string.Compare(profileSymbol, garbageHashTag, true) != 0)
                        {
                            garbageHashTag = profileSymbol;
                            profileList.Add(new List<mPoint3D>()
                            {
                                new mPoint3D()
                                {
                                    X = x,
                                    Y = y,
                                    Z = z
                                }
                            });
                        }
                        else
                        {
                            List<mPoint3D> lastProfile = profileList.Last();
                            if (lastProfile != null)
                            {
                                lastProfile.Add(new mPoint3D()
                                {
                                    X = x,
                                    Y = y,
                                    Z = z
                                });
                            }
                        }
                    }
                    // The last profile has no following symbol change to trigger its flush, so it
                    // is written here after the loop.
                    if (currentProfilePointsList.Count() > 0)
                    {
                        ResizeAndRewriteFlt(ref sb, ref currentProfilePointsList, vm: vm);
                    }
                }
                catch (Exception e)
                {
                    _logService.Err($"!!ОШИБКА!! Метод \"selnevel.PRISC3D.BL.SurfaceBL.CreateFileSurfaceFromBORProfile(string filePath)\" - при работе с файлом \"{disFilePath}\", обнаружена ошибка на номере строки {lineCount}. Код ошибки: {e.Message}.");
                    throw new Exception($"!!ОШИБКА!! Метод \"selnevel.PRISC3D.BL.SurfaceBL.CreateFileSurfaceFromBORProfile(string filePath)\" - при работе с файлом \"{disFilePath}\", обнаружена ошибка на номере строки {lineCount}. Код ошибки: {e.Message}.");
                }
            }

            #endregion

            #region запись отредактированных поверхностей в новый файл с расширением *.flt

            string fltFilePath = vm.FltFilePath;
            try
            {
                // Any existing .flt file at this path is overwritten with the whole buffer in a
                // single write.
                using (StreamWriter sw = new(fltFilePath))
                {
                    sw.Write(sb.ToString());
                }
            }
            catch (Exception e)
            {
                _logService.Err($"!!ОШИБКА!! Метод \"selnevel.PRISC3D.BL.SurfaceBL.CreateFileSurfaceFromBORProfile(string filePath)\" - при выполнении записи в файл \"{fltFilePath}\", обнаружена следующая ошибка: {e.Message}.");
                throw new Exception("!!ОШИБКА!! Метод \"selnevel.PRISC3D.BL.SurfaceBL.CreateFileSurfaceFromBORProfile(string filePath)\" - при выполнении записи в файл \"" + fltFilePath + ".");
            }

            #endregion

            return fltFilePath;
        }

        /// <summary>
        /// Appends one profile to the output buffer, then replaces the caller's list with a new
        /// empty one; both parameters are ref so the caller sees the replacement. When
        /// IsMaximinTriangleLength is set, the points are first replaced by the result of
        /// MathUtils.InterpolateSetOfPoints, with MaximinTriangleLength as the distance.
        /// </summary>
        private void ResizeAndRewriteFlt(ref StringBuilder sb, ref List<mPoint3D> pointList, DisAndRegConverterM vm)
        {
            if (vm.IsMaximinTriangleLength)
            {
                pointList = MathUtils.InterpolateSetOfPoints(points: pointList, distance: vm.MaximinTriangleLength);
            }
            // The first point of a profile is written as "x, y, z", and each later point starts
            // with ", " to mark it as part of the same group. For example, (1.23456, 2, 3) becomes
            // "1.235, 2.000, 3.000", and invariant formatting keeps the dot as decimal separator.
            for (int vertexCounter = 0; vertexCounter < pointList.Count(); vertexCounter++)
            {
                var element = pointList.ElementAt(vertexCounter);
                if (vertexCounter == 0)
                {
                    sb.Append(FormattableString.Invariant($"{element.X:F3}, {element.Y:F3}, {element.Z:F3}{Environment.NewLine}"));
                }
                else
                {
                    sb.Append(FormattableString.Invariant($", {element.X:F3}, {element.Y:F3}, {element.Z:F3}{Environment.NewLine}"));
                }
            }
            // Without this reset, the next profile would be appended to these points, and they
            // would be written again on the next flush.
            pointList = new();
        }

        private void AddPointTo(List<mPoint3D> currentProfilePointsList, mPoint3D targetPoint)
        {
            currentProfilePointsList.Add(targetPoint);
        }

        #endregion
    }
}
