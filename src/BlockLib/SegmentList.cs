namespace BlockLib
{
    using System.Collections.Generic;

    /// <summary>
    /// The address ranges of a memory that one sequence reads or writes, in address order.
    /// </summary>
    class SegmentList
    {
        public struct Segment
        {
            public uint Start;
            public uint Length;
        }

        public List<Segment> Segments = new List<Segment>();
    }
}
