/*
 * A view model exposing one bindable string and one command that is built in the constructor; its
 * execute handler does nothing and its can-execute handler always returns true.
 */
using CommunityToolkit.Mvvm.Input;
using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models
{
    public class AppTestM : BaseM
    {
        private string _TestString;
        public string TestString
        {
            get { return _TestString; }
            set { SetProperty(ref _TestString, value); OnPropertyChanged(nameof(TestString)); }
        }

        public AppTestM()
        {
            InitCommands();
        }
        public RelayCommand<object> TestCommand { get; private set; }
        private void InitCommands()
        {
            TestCommand = new(TestCommand_NE, TestCommand_CE);
        }
        private void TestCommand_NE(object a)
        {
        }
        private bool TestCommand_CE(object a)
        {
            return true;
        }
    }
}
