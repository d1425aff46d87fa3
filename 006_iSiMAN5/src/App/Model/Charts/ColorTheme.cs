/*
 * Chart color palettes. Custom comes first, then the Sf-prefixed members named after Syncfusion's
 * built-in chart palettes, then further named palettes. Members are numbered in declaration order,
 * so reordering them changes each value.
 */
using iSiMAN5.App.Model.Charts;
using MaterialDesignColors;
using Syncfusion.UI.Xaml.Charts;

namespace iSiMAN5.App.Model.Charts
{
    public enum ColorTheme
    {
        Custom,
        SfAutumnBrights,
        SfBlueChrome,
        SfElite,
        SfFloraHues,
        SfGreenChrome,
        SfLightCandy,
        SfMetro,
        SfPineapple,
        SfPurpleChrome,
        SfRedChrome,
        SfSandyBeach,
        SfTomotoSpectrum,
        Rainbow,
        Sahara,
        BrownBlue,
        Scheme20,
        Lagoon,
        Brazil,
        DarkSide,
        Jungle,
        Africa,
        Primary,
        BlueRed
    }
}
