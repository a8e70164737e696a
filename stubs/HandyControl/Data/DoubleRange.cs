// Stand-in for the HandyControl package: the start and end of a RangeSlider's range.
namespace HandyControl.Data
{
    public struct DoubleRange
    {
        public DoubleRange(double start, double end)
        {
            Start = start;
            End = end;
        }

        public double Start { get; set; }

        public double End { get; set; }
    }
}
