/*
 * A grid annotation surface entry holding only a name. It does not derive from BaseM, so changing
 * Name notifies nothing.
 */
using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.GridAnnot
{
    public class GridAnnotSurfaceM
    {
        private string _name;
        public string Name
        {
            get => _name;
            set
            { 
                _name = value;
            }
        }

        public GridAnnotSurfaceM()
        {

        }

        public GridAnnotSurfaceM(string surfaceMName)
        {
            _name = surfaceMName;
        }
    }
}
