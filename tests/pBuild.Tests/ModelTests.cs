/*
 * Checks that Modification strings parse and print back the same, that Protein_Help.split lays PSM
 * intervals on fixed-length protein fragments with layers, links and coverage, and that ION.addB
 * and addY fill fixed feature slots. The modification format is index,name#label; with each entry
 * ending in a semicolon.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using pBuild;
using Xunit;

public class ModelTests
{
    [Fact]
    public void ModSites_parse_and_format_round_trip()
    {
        string mod_sites = "0,Acetyl[ProteinN-term]#1;2,Oxidation[M]#1;5,Carbamidomethyl[C]#1;";
        ObservableCollection<Modification> mods = Modification.get_modSites(mod_sites);

        Assert.Equal(new[] { 0, 2, 5 }, new[] { mods[0].Index, mods[1].Index, mods[2].Index });
        Assert.Equal("Oxidation[M]", mods[1].Mod_name);
        // Every entry carries #1, so printing with label 1 gives back the input unchanged.
        Assert.Equal(mod_sites, Modification.get_modSites(mods, 1));
        // The label part may be left out, and a PSM without modifications has "".
        Assert.Equal("2,Oxidation[M]#0;", Modification.get_modSites(Modification.get_modSites("2,Oxidation[M];"), 0));
        // An empty string yields an empty collection rather than failing.
        Assert.Empty(Modification.get_modSites(""));

        List<int> sites = null;
        // The list is passed as null and filled through the ref with the site indices.
        Modification.get_modSites_list(mod_sites, ref sites);
        Assert.Equal(new List<int> { 0, 2, 5 }, sites);
    }

    [Fact]
    public void Split_lays_psms_on_fragments_and_sets_coverage()
    {
        ObservableCollection<PSM> psms = new ObservableCollection<PSM>
        {
            new PSM { Sq = "PEPTIDEK" },                          // found at 2..9 as PEPTLDEK
            new PSM { Sq = "PEPTIDEK" },                          // same interval
            new PSM { Sq = "DEKAAR", Mod_sites = "3,Phospho[K]#0;" }, // 7..12, overlaps: layer 2
            new PSM { Sq = "WWW" },                               // not in the protein
        };
        Protein protein = new Protein { SQ = "MAPEPTLDEKAAR", psm_index = new List<int> { 0, 1, 2, 3 } };

        // A fragment length of 5 gives fragments 0 to 4, 5 to 9 and 10 to 12.
        List<Protein_Fragment> fragments = Protein_Help.split(protein, psms, 5);

        // Residues 2 to 12 are covered, so coverage is 11 of 13.
        Assert.Equal(11.0 / 13, protein.Coverage, 6);
        Assert.Equal(new[] { 0, 5, 10 }, fragments.ConvertAll(f => f.Start));
        Assert.Equal(new[] { 4, 9, 12 }, fragments.ConvertAll(f => f.End));
        // The first fragment holds only PEPTIDEK, so one layer. DEKAAR overlaps it from 7 onward
        // and goes to layer 2, which also shows in the last fragment.
        Assert.Equal(new[] { 1, 2, 2 }, fragments.ConvertAll(f => f.Max_layer));

        Interval first = fragments[0].intervals[0];
        // The two identical PSMs share one interval with Count 2. It is clipped at the fragment
        // end 4, and next index 0 points to its continuation in the following fragment.
        Assert.Equal((2, 4, 1, 2, 0), (first.Start, first.End, first.layer_number, first.Count, first.interval_next_index));
        Interval cont = fragments[1].intervals[0];
        // The continuation points back to interval 0. Next is -1 because the peptide ends at 9.
        Assert.Equal((5, 9, 0, -1), (cont.Start, cont.End, cont.interval_previous_index, cont.interval_next_index));

        Interval modified = fragments[1].intervals[1];
        Assert.Equal((7, 9, 2, 0), (modified.Start, modified.End, modified.layer_number, modified.interval_next_index));
        // Site 3 of DEKAAR is its K, at protein index 7 + 3 - 1 = 9. mod_index 0 refers to the
        // first entry of the protein's modification list.
        Assert.Equal((9, 0), (modified.modification[0].mod_site, modified.modification[0].mod_index));
        // The site at 9 lies in the middle fragment, so the part of DEKAAR in the last fragment
        // carries no modification.
        Assert.Empty(fragments[2].intervals[0].modification);
        Assert.Equal(("Phospho[K]", 1), (protein.modification[0].modification, protein.modification[0].mod_count));

        // CDE ends a fragment and FGH starts the next: they are laid on different layers.
        psms = new ObservableCollection<PSM> { new PSM { Sq = "CDE" }, new PSM { Sq = "FGH" } };
        fragments = Protein_Help.split(new Protein { SQ = "ABCDEFGHK", psm_index = new List<int> { 0, 1 } }, psms, 5);
        // CDE ends at 4 and FGH starts at 5, so they share no residue, yet FGH still goes to layer
        // 2.
        Assert.Equal((1, 2), (fragments[0].intervals[0].layer_number, fragments[1].intervals[0].layer_number));
    }

    [Fact]
    public void Ion_features_of_flag_one_go_after_the_b_and_y_blocks()
    {
        List<ION> ions = new List<ION>();
        Assert.True(ION.addB(ions, 500, "PEK", 1, 1, new int[26]));
        Assert.True(ION.addY(ions, 1500, "PEK", 1, 1, new int[26]));
        // The figures fit a scale of 2000: 500/2000 = 0.25 and 1500/2000 = 0.75, and 2001, just
        // above it, is refused.
        Assert.False(ION.addB(ions, 2001, "PEK", 1, 1, new int[26]));

        Assert.Equal((0.25, 500.0), (ions[0].feature[387], ions[0].feature[388]));
        // For the y ion the scaled value and the raw mass sit two slots apart, at 580 and 582, not
        // side by side as with b.
        Assert.Equal((0.75, 500.0), (ions[1].feature[580], ions[1].feature[582]));
    }
}
