using SyroVel.Core.MVVM;
using SyroVel.PL.Models.RotatePointsByAlignment;
using System;
using System.Linq;

namespace SyroVel.PL.Models.RotatePointsByObjects;

public class RotatePointsByObjectsSettingsM : BaseM
{
    #region private members

    /// <summary>
    /// A fresh group with a null name until a real selection is assigned.
    /// </summary>
    private PointGroupM _selectedPointGroup = new();
    #endregion
    #region public members

    public PointGroupM SelectedPointGroup
    {
        get => _selectedPointGroup;
        set
        {
            SetProperty(ref _selectedPointGroup, value);
            OnPropertyChanged(nameof(SelectedPointGroup));
        }
    }
    #endregion
    #region public members

    /// <summary>
    /// Writes the backing field directly, so no change notification is raised; the selection is
    /// null when the collection is empty.
    /// </summary>
    public static RotatePointsByObjectsSettingsM GetDefaults(RotatePointsByObjectsCollectionsM rotatePointsByObjectsColls)
    {
        return new RotatePointsByObjectsSettingsM
        {
            _selectedPointGroup = rotatePointsByObjectsColls.PointGroupColl.FirstOrDefault()
        };
    }

    // Metoda koja proverava da li grupa sa datim imenom postoji u kolekciji
    public static bool IsPointGroupExist(RotatePointsByObjectsCollectionsM rotatePointsByObjectsColls, string pointGroupName)
    {
        // Matching ignores case, so "Road" and "ROAD" name the same group.
        foreach (var item in rotatePointsByObjectsColls.PointGroupColl)
        {
            if (item.Name.Equals(pointGroupName, StringComparison.OrdinalIgnoreCase))
            {
                // Vraća true samo ako je pronađen tačan match
                return true;
            }
        }

        // Ako nije pronađen tačan match, vraća false
        return false;
    }

    // Metoda koja vraća grupu sa datim imenom iz kolekcije
    public static PointGroupM GetPointGroupByName(RotatePointsByObjectsCollectionsM rotatePointsByObjectsColls, string pointGroupName)
    {
        // When no name matches, the first group is returned instead of null; null comes back only
        // for an empty collection.
        foreach (var item in rotatePointsByObjectsColls.PointGroupColl)
        {
            if (item.Name.Equals(pointGroupName, StringComparison.OrdinalIgnoreCase))
            {
                // Vraća grupu samo ako je pronađen tačan match
                return item;
            }
        }

        // Ako nije pronađen tačan match, vraća prvu grupu iz kolekcije
        return rotatePointsByObjectsColls.PointGroupColl.FirstOrDefault();
    }
    #endregion
}
