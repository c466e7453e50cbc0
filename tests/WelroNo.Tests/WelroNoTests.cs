/*
 * Tests the library explorer helpers. The main ini stores libraries that can be appended and
 * removed by name, and the sub ini holds a single library that a rewrite replaces. The tests also
 * count the drawings in a folder and read preview images from synthetic drawing files. Colour text
 * is parsed and produced through a queue of scripted editor answers, and library fields are
 * validated. Each test works in its own new temporary folder.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ColorMethod = Autodesk.AutoCAD.Colors.ColorMethod;
using Autodesk.AutoCAD.EditorInput;
using WelroNo.UI.Model;
using WelroNo.Utils;
using Xunit;

public class WelroNoTests
{
  static string NewDir()
  {
    var dir = Path.Combine(Path.GetTempPath(), "welrono-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(dir);
    return dir;
  }

  /// <summary>
  /// Test libraries differ only in name and path; layer "Blocks", status "1" and the colour text
  /// are shared.
  /// </summary>
  static Library Lib(string name, string path) => new Library(name, "DWGX", path, "*.DWG", "1", "Blocks", "12,34,56:::ByColor:::none");

  [Fact]
  public void MainIniRoundTripsEveryLibraryAndRemovesOneByItsName()
  {
    var dir = NewDir();
    var ini = Path.Combine(dir, "dwgexplorermain.ini");
    // A main ini that does not exist yet reads as null, not as an empty list.
    Assert.Null(Helper.ReadINI(ini));
    Helper.AppendLibraryToINI(Lib("Doors", dir), ini);
    Helper.AppendLibraryToINI(Lib("Windows", Path.Combine(dir, "w")), ini);
    var libs = Helper.ReadINI(ini);
    Assert.Equal(new[] { "Doors", "Windows" }, libs.Select(l => l.Name));
    Assert.Equal(Lib("Doors", dir).ToString(), libs[0].ToString());
    Helper.RemoveLibraryFromINI(libs[0], ini);
    Assert.Equal("Windows", Assert.Single(Helper.ReadINI(ini)).Name);
    Helper.RemoveLibraryFromINI(libs[1], ini);
    // Removing the last library makes the main ini read as null again.
    Assert.Null(Helper.ReadINI(ini));
  }

  [Fact]
  public void SubIniHoldsOneLibraryAndAnEmptyOneGivesAnEmptyList()
  {
    var sub = Path.Combine(NewDir(), "dwgexplorersub.ini");
    Helper.ReWriteINI(sub, "");
    // Unlike the main ini, an empty sub ini read with 1 gives an empty list.
    Assert.Empty(Helper.ReadINI(sub, 1));
    Helper.ReWriteINI(sub, Lib("Old", "x").ToString());
    // The second rewrite replaces the first, so only Chairs remains.
    Helper.ReWriteINI(sub, Lib("Chairs", "c:\\lib\\chairs").ToString());
    var lib = new Library(Assert.Single(Helper.ReadINI(sub, 1)));
    Assert.Equal(("Chairs", "c:\\lib\\chairs", "Blocks", "12,34,56:::ByColor:::none", "1"), (lib.Name, lib.Path, lib.Layer, lib.Colour, lib.Status));
  }

  [Fact]
  public void CounterCountsTheFolderOwnDrawings()
  {
    var dir = NewDir();
    foreach (var f in new[] { "a.dwg", "b.DWG", "c.dxf", "d.dwg.bak" }) File.WriteAllText(Path.Combine(dir, f), "");
    Directory.CreateDirectory(Path.Combine(dir, "sub"));
    File.WriteAllText(Path.Combine(dir, "sub", "e.dwg"), "");
    // Only a.dwg and b.DWG count. The match ignores case, the .dxf and .dwg.bak files have other
    // extensions, and sub/e.dwg lies in a subfolder.
    Assert.Equal(" (2)", Helper.BuildTreeNodeBlockCounter(new DirectoryInfo(dir), new[] { "dwg" }));
  }

  /// <summary>A .dwg-shaped file: version, the preview address at byte 13, and there the preview entries.</summary>
  static string Dwg(byte code, byte[] data, int cut = 0)
  {
    var ms = new MemoryStream();
    var w = new BinaryWriter(ms);
    w.Write(System.Text.Encoding.ASCII.GetBytes("AC1032\0\0\0\0\0\0\0"));
    // The version text is 13 bytes ("AC1032" plus 7 zeros), so this int32 lands at byte 13 and
    // points to offset 32.
    w.Write(32);
    ms.Position = 32;
    w.Write(new byte[] { 0x1F, 0x25, 0x6D, 0x07, 0xD4, 0x36, 0x28, 0x28, 0x9D, 0x57, 0xCA, 0x3F, 0x9D, 0x44, 0x10, 0x2B });
    // After 16 fixed bytes come the block size and an entry count of 2. The first entry has type 1
    // with zero address and size, and the second has the given code with data at offset 80.
    w.Write(data.Length + 10);
    w.Write((byte)2);
    w.Write((byte)1); w.Write(0); w.Write(0);
    w.Write(code); w.Write(80); w.Write(data.Length);
    ms.Position = 80;
    w.Write(data);
    var path = Path.Combine(NewDir(), "block.dwg");
    // Dropping cut bytes from the end shortens the preview data, so reading it runs past the file
    // end.
    File.WriteAllBytes(path, ms.ToArray().Take((int)ms.Length - cut).ToArray());
    return path;
  }

  [Fact]
  public void ThumbnailsAreThePicturesStoredInTheDrawing()
  {
    // An 8-bit DIB, 2 x 1: a 256-colour palette, then one padded row of palette indexes.
    var dib = new byte[40 + 256 * 4 + 4];
    BitConverter.GetBytes(40).CopyTo(dib, 0);
    BitConverter.GetBytes(2).CopyTo(dib, 4);
    BitConverter.GetBytes(1).CopyTo(dib, 8);
    BitConverter.GetBytes((short)1).CopyTo(dib, 12);
    BitConverter.GetBytes((short)8).CopyTo(dib, 14);
    // Palette entries are blue, green, red, reserved, so entry 1 is red and entry 2 is blue.
    dib[40 + 4 * 1 + 2] = 255;
    dib[40 + 4 * 2 + 0] = 255;
    // The only row holds indexes 1 and 2, padded to 4 bytes, giving red at x 0 and blue at x 1.
    dib[40 + 1024] = 1;
    dib[40 + 1025] = 2;
    var bmp = (Bitmap)Helper.GetDWGthumbnail(Dwg(2, dib));
    Assert.Equal((2, 1), (bmp.Width, bmp.Height));
    Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bmp.GetPixel(0, 0).ToArgb());
    Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), bmp.GetPixel(1, 0).ToArgb());

    var png = new MemoryStream();
    new Bitmap(3, 5).Save(png, ImageFormat.Png);
    var path = Dwg(6, png.ToArray());
    // Code 6 holds a PNG. GetDWGthumbnail returns null for it, while GetDWGthumbnail2 decodes it
    // to the 3 x 5 image.
    Assert.Null(Helper.GetDWGthumbnail(path));
    Assert.Equal(5, Helper.GetDWGthumbnail2(path).Height);
  }

  [Fact]
  public void NoPreviewGivesNullAndACutPreviewThrows()
  {
    var none = Path.Combine(NewDir(), "none.dwg");
    // A file of 64 zero bytes has no preview, and both readers return null for it.
    File.WriteAllBytes(none, new byte[64]);
    Assert.Null(Helper.GetDWGthumbnail(none));
    Assert.Null(Helper.GetDWGthumbnail2(none));
    Assert.Throws<EndOfStreamException>(() => Helper.GetDWGthumbnail2(Dwg(6, new byte[40], 10)));
  }

  [Fact]
  public void ColourMethodIsReadFromItsNameOrNumber()
  {
    // Either an enum name or its number text is accepted, and any other word throws.
    Assert.Equal(195, (int)acd.ConvertStringToColorMethod("ByAci"));
    Assert.Equal(ColorMethod.ByColor, acd.ConvertStringToColorMethod("194"));
    Assert.Throws<ArgumentException>(() => acd.ConvertStringToColorMethod("red"));
  }

  [Fact]
  public void ColourDialogGivesTheTextToStoreAndArgb()
  {
    // Each queued answer serves one dialog call: an index, an RGB triple, a book and colour name
    // split by $, and an empty answer that cancels.
    foreach (var a in new[] { "1", "12,34,56", "PANTONE+ Solid Coated$PANTONE 123 C", "" }) Editor.Answers.Enqueue(a);
    // Index 1 is stored as ByAci, and its ARGB comes back as opaque red.
    Assert.Equal(new[] { "1:::ByAci:::none", "255", "255", "0", "0" }, acd.ShowColorDialog(""));
    Assert.Equal(new[] { "12,34,56:::ByColor:::none", "255", "12", "34", "56" }, acd.ShowColorDialog(""));
    Assert.Equal("PANTONE 123 C:::ByColor:::PANTONE+ Solid Coated", acd.ShowColorDialog("")[0]);
    Assert.Null(acd.ShowColorDialog(""));
  }

  [Fact]
  public void LibraryValidatesPathNameAndLayerAndMatchesOnPathOrName()
  {
    var dir = NewDir();
    Assert.True(Lib("Doors", dir).IsValid);
    Assert.Equal(Resources.Library_Path_is_not_exist, Lib("Doors", Path.Combine(dir, "gone"))["Path"]);
    Assert.Equal(Resources.Library_name_is_missing, Lib(" ", dir)["Name"]);
    var lib = Lib("Doors", dir);
    lib.Layer = "a:b";
    Assert.False(lib.IsValid);
    // Libraries are equal when either the path or the name matches.
    Assert.True(Lib("Doors", "x").Equals(Lib("Other", "x")) && Lib("Doors", "x").Equals(Lib("Doors", "y")));
    Assert.False(Lib("Doors", "x").Equals(Lib("Other", "y")));
  }
}
