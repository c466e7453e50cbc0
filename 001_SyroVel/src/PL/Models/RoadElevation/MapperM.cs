/*
 * Extension methods convert subassembly points to PointM values and back, either one at a time or
 * as whole collections. Each collection overload builds a new list or observable collection by
 * calling the single-item Map on every element, keeping their order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SyroVel.PL.Models.RoadElevation;

public static class MapperM
{
    /// <summary>
    /// TextOffset goes to Offset and IsOverrideColor to OverrideColor, and the colour is split into
    /// separate A, R, G and B channel values.
    /// </summary>
    public static PointM Map(this SubAssemblyPointM model)
    {
        return new PointM
        {
            IsSelected = model.IsSelected,
            Code = model.Code,
            Offset = model.TextOffset,
            OverrideColor = model.IsOverrideColor,
            A = model.Color.A,
            R = model.Color.R,
            G = model.Color.G,
            B = model.Color.B
        };
    }

    /// <summary>
    /// An empty input gives an empty list.
    /// </summary>
    public static List<PointM> Map(this ObservableCollection<SubAssemblyPointM> model)
    {
        List<PointM> res= new List<PointM>();
        foreach (SubAssemblyPointM point in model)
        {
            res.Add(point.Map());
        }

        return res;
    }

    public static ObservableCollection<SubAssemblyPointM> Map(this List<PointM> model)
    {
        ObservableCollection<SubAssemblyPointM> res = new();
        foreach (PointM point in model)
        {
            res.Add(point.Map());
        }
        return res;
    }

    /// <summary>
    /// Each channel is narrowed with an explicit byte cast before Color.FromArgb rebuilds the
    /// colour.
    /// </summary>
    public static SubAssemblyPointM Map(this PointM model)
    {
        return new SubAssemblyPointM
        {
            IsSelected = model.IsSelected,
            Code = model.Code,
            TextOffset = model.Offset,
            IsOverrideColor = model.OverrideColor,
            Color = Color.FromArgb((byte)model.A, (byte)model.R, (byte)model.G, (byte)model.B),
        };
    }
}
