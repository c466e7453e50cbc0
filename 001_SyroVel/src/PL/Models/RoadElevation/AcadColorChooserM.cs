using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SyroVel.PL.Models.RoadElevation;

/// <summary>
/// Modul za hendlovanje sa Autocad color definicijama
/// </summary>
public class AcadColorChooserM
{
    /// <summary>
    /// Names must match exactly, including case; null or any unknown name yields ColorMethod.None.
    /// Foreground is matched only as "ForeGround".
    /// </summary>
    public static ColorMethod ConvertStringToColor(string str)
    {
        var ret_val = ColorMethod.None;
        switch(str)
        {
            case "ByLayer":
                return ColorMethod.ByLayer;
            case "ByBlock":
                return ColorMethod.ByBlock;
            case "ByColor":
                return ColorMethod.ByColor;
            case "ByAci":
                return ColorMethod.ByAci;
            case "ByPen":
                return ColorMethod.ByPen;
            case "ForeGround":
                return ColorMethod.Foreground;
            case "LayerOff":
                return ColorMethod.LayerOff;
            case "LayerFrozen":
                return ColorMethod.LayerFrozen;
            case "None":
                return ColorMethod.None;
        }

        return ret_val;
    }

    /// <summary>
    /// Returns null when the dialog is cancelled.
    /// </summary>
    public static ColorM SelectAutoCADColor()
    {
        ColorM color = null;

        // Otvaranje standardnog Autocad ColorPicker-a
        ColorDialog dialog = new ColorDialog();
        if(dialog.ShowDialog()== System.Windows.Forms.DialogResult.OK)
        {
            color=new ColorM(dialog.Color.ColorValue);
        }
        return color;
    }

    /// <summary>
    /// Metoda koja pokreće dijalog za biranje boje iz AutoCad-a na osnovu string reprezentacije boje
    /// </summary>
    /// <param name="str"> String u se prosleđuje podatak trenutne boje kao string reprezentacija</param>
    /// <returns>U string nizu se vraća podatak izabrane boje
    /// string array[0] je naziv boje
    /// string array[1] je alpha vrednost
    /// string array[2] je Red
    /// string array[3] je Green
    /// string array[4] je Blue
    /// </returns>
    public static string[] ChooseAcadColor(string str)
    {
        //get the Autocad document
        Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        //Get the Database and the Editor of the current Autocad drawing
        Autodesk.AutoCAD.DatabaseServices.Database acCurDb = acDoc.Database;
        // An active document is required: acDoc is dereferenced outside the try block, so with no
        // drawing open the exception propagates to the caller.
        Editor ed = acDoc.Editor;

        string[] color_data = { "", "", "", "", "" };

        //Instantiate a new color dialog
        ColorDialog color_dlg = new ColorDialog();

        
        //Split string into pieces that represent color
        try
        {
            string[] str_sep = new string[] { "|" };
            // Input has the form "name|method|book", e.g. "red|ByAci|null",
            // "255.128.0|ByColor|null" or "entry|ByColor|bookname". Empty segments are dropped, so
            // the parts after an empty one shift left.
            string[] color_string = str.Split(str_sep, StringSplitOptions.RemoveEmptyEntries);
            // Ako je color data Index Color
            if ((int)ConvertStringToColor(color_string[1]) ==
                (int)ColorMethod.ByAci)
            {
                // The seven standard names map to ACI 1–7; anything else must be a decimal index
                // such as "30", or parsing throws.
                short Index = 0;

                switch (color_string[0])
                {
                    case "red":
                        Index = 1;
                        break;

                    case "yellow":
                        Index = 2;
                        break;

                    case "green":
                        Index = 3;
                        break;

                    case "cyan":
                        Index = 4;
                        break;

                    case "blue":
                        Index = 5;
                        break;

                    case "magenta":
                        Index = 6;
                        break;

                    case "white":
                        Index = 7;
                        break;

                    default:
                        Index = (Int16)Int32.Parse(color_string[0]);
                        break;
                }

                //Set the dialog
                color_dlg.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ConvertStringToColor(color_string[1]), Index);
            }

                // Ako je color data RGB color
                else if ((int)ConvertStringToColor(color_string[1]) ==
                         (int)ColorMethod.ByColor
                         && color_string[2] == "null")
            {
                // List<string> split strings and convert to int
                string[] sep_string = new string[] { "." };
                // RGB parts are dot-separated; each keeps only its low byte, so on little-endian
                // machines "256" becomes 0.
                string[] color_val = color_string[0].Split(sep_string, StringSplitOptions.RemoveEmptyEntries);
                //Set the dialog
                color_dlg.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(BitConverter.GetBytes(int.Parse(color_val[0]))[0], BitConverter.GetBytes(int.Parse(color_val[1]))[0], BitConverter.GetBytes(int.Parse(color_val[2]))[0]);
                
            }
            else if ((int)ConvertStringToColor(color_string[1]) ==
                     (int)ColorMethod.ByColor
                     && color_string[2] != "null")

            {
                // Color-book entry: part 0 is the entry name, part 2 the book name.
                color_dlg.Color = Autodesk.AutoCAD.Colors.Color.FromNames(color_string[0], color_string[2]);
            }
        }
        catch
        {
            // Malformed input (null, too few parts, non-numeric values) opens the dialog on ACI 7
            // instead of failing. A method other than ByAci or ByColor leaves the dialog's own
            // initial color.
            color_dlg.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, 7);

        }
        
        if (color_dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            System.Drawing.Color color = color_dlg.Color.ColorValue;
            // Parts 1–4 hold alpha, red, green and blue as decimal text, e.g. "255", "255", "0",
            // "0" for pure red.
            color_data[1] = color.A.ToString();
            color_data[2] = color.R.ToString();
            color_data[3] = color.G.ToString();
            color_data[4] = color.B.ToString();

            string strElementName = color_dlg.Color.BookName;
            string strElementType = color_dlg.Color.ColorMethod.ToString();
            string strColorEntry = color_dlg.Color.ColorNameForDisplay;
            string delimiter = "|";
            // Part 0 is rebuilt in the same "name|method|book" shape this method parses, with
            // "null" standing in for an empty method or book name.
            color_data[0] = strColorEntry;
            if (strElementType.Length > 0)
                color_data[0] += delimiter + strElementType;
            else
                color_data[0] += delimiter + "null";
            if (strElementName.Length > 0)
                color_data[0] += delimiter + strElementName;
            else
                color_data[0] += delimiter + "null";

        }
        else
        {
            // Cancelling returns null rather than the array of empty strings.
            return null;
        }
        return color_data;

    }


}
