/*
 * Keeps a process-wide list of name/version pairs with no duplicates. AddItem asks IsExist for an
 * equal entry and either stores the new item or returns the one already stored, so callers should
 * keep the returned instance.
 */
using Valtevia.ClientCommon;

namespace Valtevia.Client.AutoCAD;

public class AppItem
{
  public string Name { get; set; }
  public string Version { get; set; }
  public bool IsLicensed { get; set; }

  public AppItem(string name, string version)
  {
    Name = name;
    Version = version;
    IsLicensed = false;
  }

  /// <summary>
  /// Items are equal when their name_version strings match, so ("A_B","C") and ("A","B_C") both
  /// give "A_B_C" and count as equal. IsLicensed is ignored, and a null other throws.
  /// </summary>
  public bool IsEquals(AppItem other)
  {
    if (GetFullName() == other.GetFullName()) return true;
    return false;
  }

  public string GetFullName()
  {
    return $"{Name}_{Version}";
  }
}



public static class History
{
  /// <summary>
  /// Static and shared by every caller; nothing here removes entries.
  /// </summary>
  public static List<AppItem> HistoryList = new();

  public static AppItem AddItem(AppItem item)
  {
    var exist = IsExist(item);
    if (exist == null)
    {
      HistoryList.Add(item);
      return item;
    }
    return exist;
  }

  /// <summary>
  /// Returns the first stored item equal to the argument, or null when there is none.
  /// </summary>
  public static AppItem IsExist(AppItem item)
  {
    AppItem? exist = null;
    foreach (var i in HistoryList)
    {
      if (i.IsEquals(item))
      {
        exist = i;
        break;
      }
    }
    return exist;
  }
}
