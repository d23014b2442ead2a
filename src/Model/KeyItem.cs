/*
 * Bindable title and selection state for one key panel entry; the constructor sets both fields
 * directly, so it raises no notifications.
 */
namespace Torbetor.Model {
    /// <summary>
    /// 按键面板
    /// </summary>
    public class KeyItem : GalaSoft.MvvmLight.ObservableObject {
        private string _title;
        private bool _selected;

        public KeyItem(string title, bool selected) {
            _title = title;
            _selected = selected;
        }
        public string Title {
            get { return _title; }
            set {
                if (_title == value) {
                    return;
                }
                _title = value;
                RaisePropertyChanged("Title");
            }
        }
        public bool Selected {
            get { return _selected; }
            set {
                if (_selected != value) {
                    _selected = value;
                }
                // Selected raises "Selected" on every set, even when the value is unchanged, while
                // Title returns early when the value is equal.
                RaisePropertyChanged("Selected");
            }
        }
    }
}
