// Stand-in for MvvmLightLibs (GalaSoft.MvvmLight), which is not served here:
// only the members that Torbetor calls, written from its callers.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace GalaSoft.MvvmLight
{
    /// <summary>
    /// Base of the bindable classes. Serializable, because the .ksf files are written
    /// with BinaryFormatter; the events are not serialized.
    /// </summary>
    [Serializable]
    public class ObservableObject : INotifyPropertyChanged, INotifyPropertyChanging
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void RaisePropertyChanging(string propertyName)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }
    }

    public class ViewModelBase : ObservableObject
    {
        public virtual void Cleanup()
        {
        }
    }
}

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute((T)parameter);
    }
}

namespace GalaSoft.MvvmLight.Messaging
{
    /// <summary>Torbetor imports this namespace and sends no message through it.</summary>
    public class Messenger
    {
    }
}
