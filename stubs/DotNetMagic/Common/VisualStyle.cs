// Stand-in for Crownwood.DotNetMagic.Common.VisualStyle of the commercial DotNetMagic library
// (not served by any registry). The programs parse a style name from their settings and hand it to
// the docking manager and tab controls, which keep it as a plain property.
namespace Crownwood.DotNetMagic.Common
{
    public enum VisualStyle
    {
        IDE,
        Plain,
        Office2003,
        IDE2005,
        Office2007Blue,
        Office2007Silver,
        Office2007Black,
        MediaPlayerBlue,
        MediaPlayerOrange,
        MediaPlayerPurple
    }
}
