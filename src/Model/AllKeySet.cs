/*
 * Holds key command definitions as serializable, bindable collections: AllKeySet owns a list of
 * AllKeyDetails, and each AllKeyDetails pairs a numeric key and a transmit mode with its own list
 * of KeySetItem commands. Constructors create every collection, so none is null until a setter
 * replaces it.
 */
namespace Torbetor.Model {
    using System;
    using System.Collections.ObjectModel;
    using Torbetor.Common;

    /// <summary>
    /// 所有的关键指令集合
    /// </summary>
    [Serializable]
    public class AllKeySet : GalaSoft.MvvmLight.ObservableObject {
        public ObservableCollection<AllKeyDetails> CurKeySets { get; set; }

        public AllKeySet() {
            CurKeySets = new ObservableCollection<AllKeyDetails>();
        }
    }

    /// <summary>
    /// 关键指令详细
    /// </summary>
    [Serializable]
    public class AllKeyDetails : GalaSoft.MvvmLight.ObservableObject {
        public ObservableCollection<KeySetItem> SubKeySets { get; set; }

        public int KeyName { get; set; }

        public TransmitMode TranMode { get; set; }

        public AllKeyDetails() {
            SubKeySets = new ObservableCollection<KeySetItem>();
        }

        /// <summary>
        /// Returns a header line "Key:&lt;number&gt; &lt;mode&gt;" followed by each sub-item's own
        /// text, every line ending in CRLF; with no sub-items only the header line comes back.
        /// </summary>
        public override string ToString() {
            string strData = "Key:" + KeyName.ToString() + " " + TranMode.ToString() + "\r\n";
            foreach (KeySetItem subItem in SubKeySets) {
                strData += subItem.ToString() + "\r\n";
            }

            return strData;
        }
    }
}
