/*
 * Design-time data service: each method builds fixed sample data and passes it to the callback
 * synchronously with a null error, without reading any configuration.
 */
namespace Torbetor.Design
{
    using Torbetor.Model;
    using System;
    using System.Collections.ObjectModel;
    public class DesignDataService : IDataService
    {
        public void GetData(Action<DataItem, Exception> callback)
        {
            // Use this to create design time data

            var item = new DataItem("Welcome to MVVM Light [design]");
            // The callback runs before GetData returns.
            callback(item, null);
        }

        public void GetShowExtPanel(Action<ExtPanelItem, Exception> callback)
        {
            // The extension panel flag is always true here, while the runtime service derives it
            // from the main view model.
            var item = new ExtPanelItem(true);
            callback(item, null);
        }

        public void GetKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback)
        {
            var collection = new ObservableCollection<KeyItem>();
            for (int i = 1; i <= 6; i++)
            {
                // Convert.ToBoolean(i % 2) is true for odd i, so keys "1" to "6" come out true,
                // false, true, false, true, false.
                var item = new KeyItem(i.ToString(), Convert.ToBoolean(i%2));
                collection.Add(item);
            }
            callback(collection, null);
        }

        public void GetKeyCollections1(Action<ObservableCollection<KeyItem>, Exception> callback)
        { 
        
        }

        public void GetExtKeyCollections1(Action<ObservableCollection<KeyItem>, Exception> callback)
        { 
        }
        public void GetExtKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback)
        {
            var collection = new ObservableCollection<KeyItem>();
            for (int i = 1; i <= 6; i++)
            {
                // Same six alternating keys as GetKeyCollections.
                var item = new KeyItem(i.ToString(), Convert.ToBoolean(i % 2));
                collection.Add(item);
            }
            callback(collection, null);
        }

        public void GetKeySetInfo(Action<KeySetItem, Exception> callback)
        {
            // A default KeySetItem: Id -1, empty strings and ControlType.Unknown.
            var item = new KeySetItem();
            callback(item, null);
        }
  
    }
}
