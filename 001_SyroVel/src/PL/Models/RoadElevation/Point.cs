/*
 * Describes one RoadElevation entry as a code, an offset, a selection flag, an override flag and
 * four ints named A, R, G and B. Every property only reads and writes its backing field, with no
 * checks and no change notification raised in the setters.
 */
using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.RoadElevation
{
    public class Point : BaseM
    {
        private bool _isSelected;

        private string _code;

        /// <summary>
        /// Offset is a double with no sign or range check, so negative values are stored as given.
        /// </summary>
        private double _offset;

        /// <summary>
        /// Nothing links this flag to A, R, G and B, so the four ints keep their values whether it
        /// is true or false.
        /// </summary>
        private bool _overrideColor;

        /// <summary>
        /// A, R, G and B are plain ints with no range check, so any int, negative or large, is
        /// stored unchanged.
        /// </summary>
        private int _a;

        private int _r;

        private int _g;

        private int _b;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
            }
        }

        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }

        public double Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }

        public bool OverrideColor
        {
            get
            {
                return _overrideColor;
            }
            set
            {
                _overrideColor = value;
            }
        }

        public int A
        {
            get
            {
                return _a;
            }
            set
            {
                _a = value;
            }
        }

        public int R
        {
            get
            {
                return _r;
            }
            set
            {
                _r = value;
            }
        }

        public int G
        {
            get
            {
                return _g;
            }
            set
            {
                _g = value;
            }
        }

        public int B
        {
            get
            {
                return _b;
            }
            set
            {
                _b = value;
            }
        }

        public Point()
        {
        }
    }
}
