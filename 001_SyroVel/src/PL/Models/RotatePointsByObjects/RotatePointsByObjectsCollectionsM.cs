using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.RotatePointsByObjects
{
    /// <summary>
    /// Point group choices for the rotate points tool; PointGroupColl is in the other part.
    /// </summary>
    public partial class RotatePointsByObjectsCollectionsM : BaseM
    {
    }
}
