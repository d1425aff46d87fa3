/*
 * Pairs two single-precision floats as one mutable record for NTv2 grid transformation.
 */
namespace iSiMAN5.App.Controls.Map.Transformation.NTv2
{
    public struct ShiftRecord
    {
        public float Item1;
        public float Item2;
    }
}
