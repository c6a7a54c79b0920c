using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace pBuild
{
    /// <summary>
    /// The cross-link results on display: their PSMs (pLink.PSM), the spectra of a .plabel file
    /// with title_index (title -> index in spectra), and the linkers.
    /// </summary>
    public class pLink_Result
    {
        public ObservableCollection<PSM> psms = new ObservableCollection<PSM>();
        public ObservableCollection<Spectra> spectra = new ObservableCollection<Spectra>();
        public Hashtable title_index = new Hashtable();
        public string Link_Name = "";
        public double Link_mass;
        public List<string> Link_Names = new List<string>();
        public List<double> Link_masses = new List<double>();
        public pLink_Label pLink_label = new pLink_Label();
    }

    /// <summary>
    /// How the cross-linked pairs are labelled (pQuant.param label_flag): 0 by a light and a
    /// heavy linker, 1 by labelled peptides (label rows 1 and 2), 2 not at all.
    /// </summary>
    public class pLink_Label
    {
        public int Flag = 2;
        public List<double> Linker_Masses = new List<double>();
    }
}
