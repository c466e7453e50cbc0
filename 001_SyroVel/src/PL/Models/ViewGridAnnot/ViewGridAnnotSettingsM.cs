/*
 * Holds the options for grid annotation with change notification, so a WPF view can bind to each
 * option. Each setter stores its value through SetProperty and then calls OnPropertyChanged for
 * the same name. GetDefaults returns a starting set of values.
 */
using SyroVel.Core.MVVM;
using System.Windows.Automation;

namespace SyroVel.PL.Models.ViewGridAnnot
{
    public class ViewGridAnnotSettingsM : BaseM
    {
        private int gridInterval;

        public int GridInterval
        {
            get => gridInterval; 
            set
            {
                SetProperty(ref gridInterval, value);
                OnPropertyChanged(nameof(GridInterval));
            }
        }

        private double textSize;

        public double TextSize
        {
            get => textSize;
            set
            {
                SetProperty(ref textSize, value);
                OnPropertyChanged(nameof(TextSize));
            }
        }

        private bool isDrawViewportGrid;

        public bool IsDrawViewportGrid
        {
            get => isDrawViewportGrid;
            set
            {
                SetProperty(ref isDrawViewportGrid, value);
                OnPropertyChanged(nameof(IsDrawViewportGrid));
            } 
        }

        private void IsDrawViewportGrid_PropertyChanged()
        {
            if (isDrawViewportGrid)
            {
                IsGridLines = false;
                IsGridSymbols = false;
                return;
            }
            IsGridLines = true;
            IsGridSymbols = true;
        }

        private bool isGridLines;

        public bool IsGridLines
        {
            get => isGridLines; 
            set
            {
                SetProperty(ref isGridLines, value);
                OnPropertyChanged(nameof(IsGridLines));
            }
        }
        private bool isGridSymbols;

        public bool IsGridSymbols
        {
            get => isGridSymbols; 
            set
            {
                SetProperty(ref isGridSymbols, value);
                OnPropertyChanged(nameof(IsGridSymbols));
            }
        }

        private bool isAddNorthArrow; 

        public bool IsAddNorthArrow
        {
            get => isAddNorthArrow; 
            set
            {
                SetProperty(ref isAddNorthArrow, value);
                OnPropertyChanged(nameof(IsAddNorthArrow));
            }
        }


        private bool isAddPortPaperSpaceToModelSpace;

        public bool IsAddPortPaperSpaceToModelSpace
        {
            get => isAddPortPaperSpaceToModelSpace; 
            set
            {
                SetProperty(ref isAddPortPaperSpaceToModelSpace, value);
                OnPropertyChanged(nameof(IsAddPortPaperSpaceToModelSpace));
            }
        }

        /// <summary>
        /// The initializer runs the setters in order: an interval of 100, a text size of 2.5, and
        /// the viewport grid and north arrow on. IsGridLines, IsGridSymbols and
        /// IsAddPortPaperSpaceToModelSpace are not set, so they keep the bool default of false.
        /// </summary>
        public static ViewGridAnnotSettingsM GetDefaults()
        {
            return new ViewGridAnnotSettingsM()
            {
                GridInterval = 100,
                TextSize = 2.5,
                IsDrawViewportGrid = true,
                IsAddNorthArrow = true,
            };
        }
    }
}
