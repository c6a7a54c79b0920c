namespace pBuild.pLink
{
    /// <summary>
    /// A cross-linked PSM: the base holds the first peptide (Sq, Mod_sites), this the second one
    /// and the linked residue of each (1-based sites, as in Mod_sites).
    /// </summary>
    public class PSM : pBuild.PSM
    {
        public string Sq2 { get; set; }
        public string Mod_sites2 { get; set; }
        public int Link_site1 { get; set; }
        public int Link_site2 { get; set; }

        public PSM()
        {
            this.Sq2 = "";
            this.Mod_sites2 = "";
        }
    }
}
