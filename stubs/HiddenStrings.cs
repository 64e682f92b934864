// Stand-in for the program's hidden string table and hidden resources. The texts and protocol
// data stay hidden: each id or getter gives a placeholder made from its id or name alone.
namespace StringResources
{
    public static class StringTable
    {
        public static string GetString(int id)
        {
            return "#" + id;
        }
    }
}

namespace ML2Mini.Properties
{
    internal partial class Resources
    {
        internal static string riAZJ5l9p() => "#" + nameof(riAZJ5l9p);
        internal static string rw2o5PgMm() => "#" + nameof(rw2o5PgMm);
        internal static string Te5dbA1o9() => "#" + nameof(Te5dbA1o9);
        internal static string UV32lrots() => "#" + nameof(UV32lrots);
        internal static string RicYGHMax() => "#" + nameof(RicYGHMax);
        internal static string ProtocolData() => "#" + nameof(ProtocolData);
        internal static string GetProtocolScript() => "#" + nameof(GetProtocolScript);
        internal static string LogReaderData => "#" + nameof(LogReaderData);
    }
}
