/*
 * Defines keyed containers that collect AutoCAD RXObjects: an abstract base fixes a Key and an
 * AddRXObject entry point, and each subclass accepts only one entity type into its own list. A
 * value of any other type, including null, fails the type test, is logged through the log service
 * and is dropped, so a list filled only through AddRXObject holds nothing but that type.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Core;
using SyroVel.Core.MVVM;
using SyroVel.Services;
using SyroVel.Services.DataProviders;
using System.Collections.Generic;

namespace SyroVel.PL.Models.CrossSectionLabels
{
    public abstract class AnnotationDataM : BaseM
    {
        /// <summary>
        /// Resolved from the application service locator as each instance is constructed, and used
        /// by both subclasses to report a rejected value.
        /// </summary>
        public readonly ILogService _logSrv = App.GetService<ILogService>();

        public abstract string Key { get; set; }

        public abstract void AddRXObject(string key, RXObject obj);
    }

    public class AnnotationDimensionM : AnnotationDataM
    {
        private string _key;

        public override string Key
        {
            get => _key;
            set => _key = value;
        }

        private List<RXObject> _blockReferenceList;

        public List<RXObject> BlockReferenceList
        {
            get { return _blockReferenceList; }
            set { _blockReferenceList = value; }
        }

        public AnnotationDimensionM()
        {
            BlockReferenceList = new();
        }

        private const string ERROR_PARAM_TYPE_MSG = "AnnotationSlopes.AddRXObject method, value must be of Autodesk.AutoCAD.DatabaseServices.BlockReference type";

        /// <summary>
        /// The key argument is ignored here, so Key keeps whatever was assigned to it directly.
        /// </summary>
        public override void AddRXObject(string key, RXObject value)
        {
            if (value is not BlockReference)
            {
                _logSrv.Err(ERROR_PARAM_TYPE_MSG);
                return;
            }
            BlockReferenceList.Add(value);
        }
    }

    public class AnnotationSlopesM : AnnotationDataM
    {
        private string _key;

        public override string Key
        {
            get => _key;
            set => _key = value;
        }

        private List<RXObject> _slopesList;

        public List<RXObject> SlopesList
        {
            get { return _slopesList; }
            set { _slopesList = value; }
        }
        public AnnotationSlopesM()
        {
            SlopesList = new();
        }

        private const string ERROR_PARAM_TYPE_MSG = "AnnotationSlopes.AddRXObject method, value must be of Autodesk.AutoCAD.DatabaseServices.Line type";

        public override void AddRXObject(string key, RXObject value)
        {
            if (value is not Line)
            {
                _logSrv.Err(ERROR_PARAM_TYPE_MSG);
                return;
            }
            // Key is overwritten on every accepted call, so after adding lines under two different
            // keys the object reports only the last one.
            Key = key;
            SlopesList.Add(value);
        }
    }
}
