/*
 * Plain data holder for a single key and value pair of strings.
 */
namespace BRABEZO
{
    public class Jezici
    {
        public string key { get; set; }
        public string value { get; set; }

    }
}
