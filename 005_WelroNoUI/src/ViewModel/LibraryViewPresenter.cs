/*
 * Presenter with no state, used as the data context type of LibraryView.
 */
namespace WelroNo.UI.ViewModel
{
  public class LibraryViewPresenter
  {
    #region Constructors

    public LibraryViewPresenter()
    {
    }
    #endregion
  }
}
