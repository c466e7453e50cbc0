/*
 * Wraps one AutoCAD xdata TypedValue array as an observable list of XdataTypedValueM entries. The
 * constructor fills that list first, then derives Description and AppName from it, because both of
 * them read the list. Two elements can be compared in two ways: IsEquals compares the entries pair
 * by pair in order, while IsRegAppNameEquals compares only the registered application names (group
 * code 1001). ObjectIds and ElementCount are only stored here and are set from outside.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using System.Linq;
using System.Text;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SyroVel.PL.Models.XdataManager
{
    public class XdataElementM : BaseM
    {
        private ObservableCollection<XdataTypedValueM> xdataTypedValueCollM = new ObservableCollection<XdataTypedValueM>();
        public ObservableCollection<XdataTypedValueM> XdataTypedValueCollM
        {
            get => xdataTypedValueCollM;
            set
            {
                SetProperty(ref xdataTypedValueCollM, value);
                OnPropertyChanged(nameof(XdataTypedValueCollM));
            }
        }
        
        private List<ObjectId> _objectIds;

        public List<ObjectId> ObjectIds
        {
            get { return _objectIds; }
            set { _objectIds = value; }
        }


        /// <summary>
        /// A null array throws from the foreach. Each TypedValue is split into its type code and
        /// raw value, keeping the array order.
        /// </summary>
        public XdataElementM(TypedValue[] xDataArr)
        { 
            foreach (TypedValue tvO in xDataArr)
            {
                XdataTypedValueCollM.Add(new XdataTypedValueM(tvO.TypeCode, tvO.Value));
            }

            Description = DefineDescrFromTypedValues();
            AppName = GetXdataAppName();
        }


        /// <summary>
        /// Entries are appended with no separator, so two entries read "...Value: XDxfCode: ...".
        /// For a code with no DxfCode member, Enum.GetName returns null and the name is left blank.
        /// </summary>
        private string DefineDescrFromTypedValues()
        {
            StringBuilder descrSB = new StringBuilder();

            foreach (var item in XdataTypedValueCollM)
            {
                descrSB.Append($"DxfCode: {Enum.GetName(typeof(DxfCode), item.TypeCode)}, Value: {item.XValue}");
            }

            return descrSB.ToString();
        }

        private string description;

        public string Description
        {
            get => description;
            set
            {
                SetProperty(ref description, value);
                OnPropertyChanged(nameof(Description));
            }
        }

        private string appName;

        public string AppName
        {
            get => appName;
            set
            {
                SetProperty(ref appName, value);
                OnPropertyChanged(nameof(AppName));
            }
        }

        private int elementCount;

        public int ElementCount
        {
            get => elementCount;
            set
            {
                SetProperty(ref elementCount, value);
                OnPropertyChanged(nameof(ElementCount));
            }
        }

      
        /// <summary>
        /// Returns the value of the first 1001 entry that is a non-empty string. Later 1001 entries
        /// are ignored, and "" is returned when none qualify.
        /// </summary>
        public string GetXdataAppName()
        {
            foreach (XdataTypedValueM xTVM in XdataTypedValueCollM)
            {
                if (xTVM.TypeCode == 1001)
                {
                    string appName = xTVM.XValue as string;
                    if (!string.IsNullOrEmpty(appName))
                    {
                        return appName;
                    }
                }
            }
            return "";
        }




        /// <summary>
        /// compares Xdata of this instance with target one.
        /// </summary>
        /// <param name="target"></param>
        /// <returns>true if the Xdata is the same</returns>
        public bool IsEquals(XdataElementM target)
        {
            // Lists of different lengths are unequal. Equal-length lists are then compared by
            // position, so the same entries in a different order are not equal.
            if (XdataTypedValueCollM.Count != target.XdataTypedValueCollM.Count)
            {
                return false;
            }
            for (int i = 0; i < XdataTypedValueCollM.Count; i++)
            {
                if (!CompareXdataTypdValue(target.XdataTypedValueCollM.ToArray()[i], XdataTypedValueCollM.ToArray()[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// compares RegappLineNames of this instance with target one.
        /// if they are the same than it can be interpretered as the same XdataType
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool IsRegAppNameEquals(XdataElementM target)
        {
            string targetName = target.GetXdataAppName();
            string thisName = GetXdataAppName();

            // Throws only when both names are empty. If just one is empty, the comparison goes
            // ahead and returns false, for example "" against "APP".
            if (string.IsNullOrEmpty(thisName) && string.IsNullOrEmpty(targetName))
            {
                throw new Exception("The comparison RegappNames of XdataElement is failed, because of both they are the empty strings");
            }
            // The comparison ignores case, so "MyApp" and "MYAPP" count as the same application.
            if (thisName.Equals(targetName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Type codes must match first. Two null values count as equal and one null counts as
        /// unequal, and otherwise object.Equals decides on the boxed values.
        /// </summary>
        private bool CompareXdataTypdValue(XdataTypedValueM tgt, XdataTypedValueM source)
        {
            if (tgt.TypeCode != source.TypeCode)
            {
                return false;
            }
            if (tgt.XValue == null && source.XValue == null)
            {
                return true;
            }
            if (tgt.XValue == null || source.XValue == null)
            {
                return false;
            }
            return tgt.XValue.Equals(source.XValue);
        }

        private string TypedValueToString(TypedValue tv)
        {
            switch (tv.TypeCode)
            {
                case 1000: // DXF code for ASCII string within Xdata.
                    return tv.Value as string;
                case 1001: // DXF code for registered application name (ASCII string up to 31 bytes long). And it is the first record in XData.
                    return string.Concat("appName: ", tv.Value as string);
                case 1040: // A floating-point value (n)
                    return ((double)tv.Value).ToString();
                case 1070: // A 16-bit signed integer (n)
                    return ((Int16)tv.Value).ToString();
                case 1071: // A 32-bit signed long (n)
                    return ((Int32)tv.Value).ToString();
                case 1010: // Point 
                    return ((Autodesk.AutoCAD.Geometry.Point3d)tv.Value).ToString();
                default:
                    return tv.Value.ToString();
            }
        }
    }
}
