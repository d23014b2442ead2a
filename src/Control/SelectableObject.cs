/*
 * Wraps a string with a selection flag, raising PropertyChanging and PropertyChanged through MVVM
 * Light's ObservableObject only when a value actually changes. Its display text comes from the
 * SchedulKey window it was given, not from the wrapped string.
 */
using GalaSoft.MvvmLight;
using System.Windows;

namespace Torbetor
{
    /// <summary>
    /// Wraps an object and adds an IsSelected property.
    /// </summary>
    public class SelectableObject : ObservableObject
    {
        public const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected;

        /// <summary>
        /// Gets/sets whether or not the object is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Setting an equal value raises no notifications.
                if (_isSelected == value)
                    return;
                RaisePropertyChanging(IsSelectedPropertyName);
                _isSelected = value;
                RaisePropertyChanged(IsSelectedPropertyName);
            }
        }

        public const string ObjectDataPropertyName = "ObjectData";
        private string _objectData = string.Empty;

     
        public string ObjectData
        {
            get { return _objectData; }
            set
            {
                if (_objectData == value)
                    return;
                RaisePropertyChanging(ObjectDataPropertyName);
                _objectData = value;
                RaisePropertyChanged(ObjectDataPropertyName);
            }
        }

        /// <summary>
        /// Set only by the three-argument constructor; the one-argument constructor leaves it null.
        /// </summary>
        private SchedulKey KeyWnd { get; set; } 

        public SelectableObject(string objectData)
        {
            _objectData = objectData;
        }

        public SelectableObject(string objectData, bool isSelected,SchedulKey keyWnd)
        {
            _isSelected = isSelected;
            _objectData = objectData;
            KeyWnd = keyWnd;
        }

        /// <summary>
        /// Returns the window's m_SelectString, so every instance built with the same SchedulKey
        /// shows the same text; KeyWnd must be set before this is called.
        /// </summary>
        public override string ToString()
        {

            return KeyWnd.m_SelectString;
        }
    }
}
