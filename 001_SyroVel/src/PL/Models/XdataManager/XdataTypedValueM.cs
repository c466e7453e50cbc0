/*
 * Holds one xdata entry, a DXF group code and its raw value, as a bindable model with change
 * notification for both properties.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using System;

namespace SyroVel.PL.Models.XdataManager
{
    public class XdataTypedValueM : BaseM
    {
        private int typeCode;

        public int TypeCode
        {
            get => typeCode; 
            set
            {
                SetProperty(ref typeCode, value);
                OnPropertyChanged(nameof(TypeCode));
            }
        }


        private object xvalue;

        public object XValue
        {
            get => xvalue; 
            set
            {
                SetProperty(ref xvalue, value);
                OnPropertyChanged(nameof(XValue));
            }
        }

        /// <summary>
        /// TypeCode is set through its setter, but the value goes straight into the field, so
        /// constructing an entry raises no XValue notification.
        /// </summary>
        public XdataTypedValueM(int typeCode, object xvalue)
        {
            TypeCode = typeCode;
            this.xvalue = xvalue;
        }
    }
}
