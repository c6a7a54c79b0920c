/*
 * Merges the per-worker result tables of a pGlyco run into the shared output directory. Each of
 * three result files is rebuilt from the first worker's copy, header included, followed by every
 * other worker's copy without its first line.
 */
using System.IO;
using System.Linq;

namespace pGlycoMultiProcess
{
    //static registration
    /**
     * This class is for merging results after muiltiprocess, providing final results
     */
    public class pGlycoFinalize : MultiProcessFinalize
    {
        private string output_dir;
        private string[] subprocess_output_dirs;
        /// <summary>
        /// Registers under "pGlyco" in DataFinalizeFactory when the type is first used.
        /// </summary>
        static pGlycoFinalize()
        {
            DataFinalizeFactory.RegisterType("pGlyco", typeof(pGlycoFinalize));
        }

        /// <summary>
        /// cfg is not stored.
        /// </summary>
        public pGlycoFinalize(string cfg, string output_dir, string[] subprocess_output_dirs)
        {
            this.subprocess_output_dirs = subprocess_output_dirs;
            this.output_dir = output_dir;
        }

        /// <summary>
        /// Overwrites any existing merged file. For example, three worker files that each hold a
        /// header plus 10 rows give one header plus 30 rows. Throws if subprocess_output_dirs is
        /// empty or a worker file is missing.
        /// </summary>
        private void _merge_a_file(string filename)
        {
            string file_to_merge = Path.Combine(output_dir, filename);
            File.WriteAllLines(file_to_merge, File.ReadAllLines(Path.Combine(subprocess_output_dirs[0], filename)));
            for (int i = 1; i < subprocess_output_dirs.Length; ++i)
            {
                string[] lines = File.ReadAllLines(Path.Combine(subprocess_output_dirs[i], filename));
                lines = lines.Skip(1).ToArray();
                File.AppendAllLines(file_to_merge, lines);
            }
        }

        public override void MergeResults()
        {
            //
            // open file of sub process and load it
            //
            _merge_a_file("pGlycoDB-GP-FDR.txt");
            _merge_a_file("pGlycoDB-GP-FDR-Pro.txt");
            _merge_a_file("pGlycoDB-GP-FDR-Pro-Quant.txt");
        }
    }

    public class pGlycoFinalizeCreator : DataFinalizeCreator
    {
        private string _cfg;
        private string _output_dir;
        private string[] _subprocess_output_dirs;

        public pGlycoFinalizeCreator(string cfg, string output_dir, string[] subprocess_output_dirs)
        {
            _cfg = cfg;
            _output_dir = output_dir;
            _subprocess_output_dirs = subprocess_output_dirs;
        }

        public override MultiProcessFinalize GetFinalize()
        {
            return new pGlycoFinalize(_cfg, _output_dir, _subprocess_output_dirs);
        }
    }
}
