/*
 * Backs the key panel window with four key lists, two for the main panel and two for the extension
 * panel, plus an ExtPanel item. Each of them is replaced whole from the data service, so the
 * property setters raise change notifications for the bindings. They stay null until RefreshStatus
 * runs, because the constructor loads nothing. Pressing a key runs CmdKeyPressed, which opens a
 * modal ProgramKeySet window for that key and, once the window closes, calls RefreshStatus to
 * reload every list, so that changed key states show.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using Torbetor.Common;
using Torbetor.Model;

namespace Torbetor.ViewModel
{
    /// <summary>
    /// 按键面板(NewProgram)绑定的ViewModel
    /// </summary>
    public class NewProgramViewModel : ViewModelBase
    {
        private readonly IDataService _dataService;

        private ObservableCollection<KeyItem> _keyCollections;
        private ObservableCollection<KeyItem> _keyCollections1;
        private ObservableCollection<KeyItem> _extKeyCollections;
        private ObservableCollection<KeyItem> _extKeyCollections1;
        private ExtPanelItem _extPanel;

        /// <summary>
        /// 主面板按键 1,2,4,7
        /// </summary>
        public ObservableCollection<KeyItem> KeyCollections
        {
            get { return _keyCollections; }
            set { _keyCollections = value; RaisePropertyChanged("KeyCollections"); }
        }

        /// <summary>
        /// 主面板按键 3,5,6,8
        /// </summary>
        public ObservableCollection<KeyItem> KeyCollections1
        {
            get { return _keyCollections1; }
            set { _keyCollections1 = value; RaisePropertyChanged("KeyCollections1"); }
        }

        /// <summary>
        /// 扩展面板按键 9,10,12,15
        /// </summary>
        public ObservableCollection<KeyItem> ExtKeyCollections
        {
            get { return _extKeyCollections; }
            set { _extKeyCollections = value; RaisePropertyChanged("ExtKeyCollections"); }
        }

        /// <summary>
        /// 扩展面板按键 11,13,14,16
        /// </summary>
        public ObservableCollection<KeyItem> ExtKeyCollections1
        {
            get { return _extKeyCollections1; }
            set { _extKeyCollections1 = value; RaisePropertyChanged("ExtKeyCollections1"); }
        }

        /// <summary>
        /// 是否显示扩展面板
        /// </summary>
        public ExtPanelItem ExtPanel
        {
            get { return _extPanel; }
            set { _extPanel = value; RaisePropertyChanged("ExtPanel"); }
        }

        /// <summary>
        /// 点击按键，打开按键设置窗口
        /// </summary>
        public RelayCommand<KeyItem> CmdKeyPressed { get; private set; }

        public NewProgramViewModel(IDataService dataService)
        {
            _dataService = dataService;
            CmdKeyPressed = new RelayCommand<KeyItem>(keyItem =>
            {
                // For a Title of "5" the window gets the caption "Key 5"; every key opened from
                // this panel uses TransmitMode.Repeat.
                ProgramKeySet programKeySet = new ProgramKeySet("Key " + keyItem.Title, keyItem.Title, TransmitMode.Repeat);
                programKeySet.Owner = ConstValue.g_newProgramWnd;
                // ShowDialog blocks here, so the reload below runs only after the key window has
                // closed.
                programKeySet.ShowDialog();
                RefreshStatus();
            });
        }

        /// <summary>
        /// 刷新按键状态(按键是否已设置指令)
        /// </summary>
        public void RefreshStatus()
        {
            // A call that reports an error leaves the previously bound list in place.
            _dataService.GetKeyCollections((items, error) => { if (error == null) KeyCollections = items; });
            _dataService.GetKeyCollections1((items, error) => { if (error == null) KeyCollections1 = items; });
            _dataService.GetExtKeyCollections((items, error) => { if (error == null) ExtKeyCollections = items; });
            _dataService.GetExtKeyCollections1((items, error) => { if (error == null) ExtKeyCollections1 = items; });
            _dataService.GetShowExtPanel((item, error) => { if (error == null) ExtPanel = item; });
        }
    }
}
