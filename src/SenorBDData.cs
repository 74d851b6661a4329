using System;

namespace DaltaRen
{
    /// <summary>
    /// One calibration point: the nominal value BDD, the reading Record and the slope K of the
    /// segment that ends here. Sorting orders by BDD, so the zero point comes first.
    /// </summary>
    public class SenorBDData : IComparable<SenorBDData>
    {
        public double BDD { get; set; }
        public double Record { get; set; }
        public double K { get; set; }

        public int CompareTo(SenorBDData other)
        {
            if (other == null) return 1;
            return BDD.CompareTo(other.BDD);
        }
    }
}
