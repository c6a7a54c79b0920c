/*
 * Builds a finalize step for pParse runs that merges nothing; the constructor's arguments are
 * ignored.
 */
namespace pGlycoMultiProcess
{
    public class pParseFinalizeCreator : DataFinalizeCreator
    {
        public pParseFinalizeCreator(string cfg, string output_dir, string[] subprocess_output_dirs)
        {
        }

        public override MultiProcessFinalize GetFinalize()
        {
            //nothing to finalize
            return new NoDataFinalize("", "", new string[1]);
        }
    }
}
