namespace pNovo3_Search.Bean {
    /// <summary>
    /// A modification of modification.ini. File_Helper.load_Modification keeps the same instance in
    /// Config_Helper.str_to_mod, so the lists find it again by reference.
    /// </summary>
    public class Modification {
        public string Name { get; set; }
        public bool Is_common { get; set; }
        public Modification(string name, bool is_common) {
            this.Name = name;
            this.Is_common = is_common;
        }
    }
}
