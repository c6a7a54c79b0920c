namespace pBuild
{
    /// <summary>
    /// Size of the peptide ladder of the MS2 spectrum. Width and Height are the last sizes of the
    /// plot; when they change the window scales Scale_Width (pixels between two residues) and
    /// Scale_Height (pixels of one ladder row) with them.
    /// </summary>
    public static class Ladder_Help
    {
        public static double Width = 0;
        public static double Height = 0;
        public static double Scale_Width = 25;
        public static double Scale_Height = 30;
    }
}
