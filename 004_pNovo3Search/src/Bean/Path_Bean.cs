namespace pNovo3_Search.Bean {
    /// <summary>
    /// The SVM files of one group of spectra (SVM_Helper).
    /// </summary>
    public class Path_Bean {
        public string train_path;
        public string train_rangePath;
        public string train_scalePath;
        public string train_modelPath;
        public bool use_retrain_model;
        public string predict_path;
        public string predict_scalePath;
        public string predict_resPath;
        public string res_path;
    }
}
