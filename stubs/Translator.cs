// Stand-in: the licence code's own decoder is not in this project; Decode decodes nothing and returns its input.
namespace Licensing
{
    public class Translator
    {
        public static string Decode(string text)
        {
            return text;
        }
    }
}
