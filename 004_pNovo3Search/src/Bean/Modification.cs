namespace pNovo3_Search.Bean {
    /// <summary>
    /// A modification of modification.ini. Two of the same Name are equal, so the lists find one
    /// again after modification.ini is reloaded (Configure) into new instances.
    /// </summary>
    public class Modification {
        public string Name { get; set; }
        public bool Is_common { get; set; }
        public Modification(string name, bool is_common) {
            this.Name = name;
            this.Is_common = is_common;
        }
        public override bool Equals(object obj) {
            return obj is Modification other && other.Name == this.Name;
        }
        public override int GetHashCode() {
            return this.Name.GetHashCode();
        }
    }
}
