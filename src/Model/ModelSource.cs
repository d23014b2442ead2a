/*
 * Pairs a model name with upload info for model selection lists. The constructor stores its
 * arguments as given, but the setters ignore null or empty strings, so afterwards a field can only
 * be replaced by a non-empty value.
 */
namespace Torbetor.Model {
    public class ModelSource {

        private string m_ModelName = string.Empty;
        public string ModelName {
            get { return m_ModelName; }
            set {
                if (value != null && value != string.Empty) {
                    m_ModelName = value;
                }
            }
        }
        private string m_UploadInfo = string.Empty;
        public string UploadInfo {
            get { return m_UploadInfo; }
            set {
                if (value != null && value != string.Empty) {
                    m_UploadInfo = value;
                }
            }
        }
        public ModelSource(string strModel = "", string strUpload = "") {
            m_ModelName = strModel;
            m_UploadInfo = strUpload;
        }
    }
}
