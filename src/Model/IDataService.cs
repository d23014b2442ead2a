/*
 * Declares a callback-based data source. Each method returns nothing and instead takes an Action
 * that receives a result together with an Exception: a data item, an extended-panel item, key
 * collections or key-set information.
 */
using System;
using System.Collections.ObjectModel;

namespace Torbetor.Model
{
    public interface IDataService
    {
        void GetData(Action<DataItem, Exception> callback);

        void GetShowExtPanel(Action<ExtPanelItem, Exception> callback);

        void GetKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback);
        void GetExtKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback);

        void GetKeyCollections1(Action<ObservableCollection<KeyItem>, Exception> callback);
        void GetExtKeyCollections1(Action<ObservableCollection<KeyItem>, Exception> callback);
        void GetKeySetInfo(Action<KeySetItem, Exception> callback);

    }
}
