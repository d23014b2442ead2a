/*
 * DataItem carries a title fixed at construction. ExtPanelItem wraps one show/hide flag and
 * notifies bindings through "IsShowPanel" only when the value actually changes.
 */
namespace Torbetor.Model {
    public class DataItem {
        public DataItem(string title) {
            Title = title;
        }
        public string Title { get; private set; }
    }

    public class ExtPanelItem : GalaSoft.MvvmLight.ObservableObject {
        private bool _isShowPanel;
        public ExtPanelItem(bool bIsShow) {
            _isShowPanel = bIsShow;
        }
        public bool IsShowPanel {
            get { return _isShowPanel; }
            set {
                if (_isShowPanel == value) {
                    return;
                }
                _isShowPanel = value;
                this.RaisePropertyChanged("IsShowPanel");
            }
        }
    }
}
