/*
 * Holds Version as a public, writable static string, initially "1".
 */
namespace Licensing
{
    public class Messages
    {
        public static string Version = "1";
    }
}
