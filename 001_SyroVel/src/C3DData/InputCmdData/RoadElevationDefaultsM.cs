using SyroVel.PL.Models.RoadElevation;
using System.Collections.ObjectModel;

namespace SyroVel.C3DData.InputCmdData;

/// <summary>
/// What the drawing offers the road elevation command when it has no settings yet: its text styles.
/// </summary>
public class RoadElevationDefaultsM
{
    public ObservableCollection<TextStyleM> TextStyleColl { get; set; } = new();
}
