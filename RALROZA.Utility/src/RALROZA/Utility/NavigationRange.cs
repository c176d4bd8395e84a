/*
 * Start and end head ids with their term indexes, all zero by default.
 */
namespace RALROZA.Utility
{
    public class NavigationRange
    {
        public int StartHeadId = 0;
        public int EndHeadId = 0;
        public int StartTermIndex = 0;
        public int EndTermIndex = 0;
    }
}
