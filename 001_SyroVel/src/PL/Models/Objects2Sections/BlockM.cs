using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.Objects2Sections
{
    /// <summary>A block definition of the drawing, by name.</summary>
    public class BlockM : BaseM
    {
        public string Name { get; set; } = "";

        public BlockM() { }

        public BlockM(string name)
        {
            Name = name;
        }
    }
}
