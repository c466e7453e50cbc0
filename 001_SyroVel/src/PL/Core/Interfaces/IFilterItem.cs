namespace SyroVel.PL.Core.Interfaces
{
    /// <summary>An item of a filtered list; every implementer has a Name.</summary>
    public interface IFilterItem { }

    /// <summary>A placeholder item of a list.</summary>
    public interface IListDummyItem { }
}
