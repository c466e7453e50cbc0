/*
 * Wraps a DwgBlock so bindings can edit its file name, path and bitmap. Each getter reads straight
 * from the wrapped block, and each setter writes to the block and then raises PropertyChanged with
 * that property's name. Changes made directly to the block raise no notification.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Controls;

namespace WelroNo.UI.Model
{
    public class DwgBlockViewModel: INotifyPropertyChanged
    {
        /// <summary>
        /// This is a public field holding no copies, so the view model and every other holder of
        /// the block see the same values.
        /// </summary>
        public DwgBlock drawingBlock;
        public DwgBlockViewModel(DwgBlock drawingBlock)
        {
            this.drawingBlock = drawingBlock;
        }

        public string FileName
        {
            get { return drawingBlock.FileName;}
            set
            {
                drawingBlock.FileName = value;
            OnPropertyChanged("FileName");
            }
        }

        public string FilePath
        {
            get { return drawingBlock.FilePath; }
            set
            {
                drawingBlock.FilePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        public Bitmap Image
        {
            get { return drawingBlock.Image; }
            set
            {
                drawingBlock.Image = value;
                OnPropertyChanged("Image");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread between the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
