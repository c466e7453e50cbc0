/*
 * Records where a point falls on a baseline, alignment and sample line, its stations on the
 * alignment and on a temporary alignment, its X and Y, and its plot points. All of this data sits
 * in public fields with no change notification.
 */
using Autodesk.Civil.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.RoadElevation;
using SyroVel.PL.ViewModels;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;

namespace SyroVel.PL.Models
{
    public class RoadElevationIntersectPointM
    {
        public Baseline? OnBaseLine;
        public Alignment? OnAlignment;
        public SampleLine? OnMainSampleLine;
        public double OnTempAlignmentStation;
        public double OnAlignmentSation;
        public double X;
        public double Y;
        public List<RoadElevationPlotPointM>? PlotPointsColl;
        public RoadElevationIntersectPointM() { }

        private void CommandsInitialization()
        {

        }

        /// <summary>
        /// Rounds each coordinate to five decimals using Math.Round's default to-even midpoint
        /// rule. For example, X = 12.3456789 gives " X:12.34568"; the string starts with a space.
        /// </summary>
        public override string ToString() => $" X:{Math.Round(X,5)} Y:{Math.Round(Y,5)}";
    }

    
}
