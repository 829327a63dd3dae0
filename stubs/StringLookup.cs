// Stand-in: the licence code's own string table is not in this project; Get holds none of its strings and returns "".
namespace Licensing
{
    public class StringLookup
    {
        public static string Get(int index)
        {
            return "";
        }
    }
}
