// Opt6ClsCommon: the bit numbers of the user's Opt5 option mask that the serial dashboard tests
// by name (mask = 2^value). Bits 1-23 are tested by number elsewhere (menu tiles, serial form);
// these two options take the next bits.
namespace lanreTor
{
    public enum Opt6ClsCommon
    {
        ShowStopPInDisplay = 24,
        SaleFromProductDashboard = 25
    }
}
