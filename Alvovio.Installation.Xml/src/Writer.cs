/*
 * An empty public class with only a parameterless constructor.
 */
namespace Alvovio.Installation.Xml
{
    public class Writer
    {
        public Writer()
        {
        }

    }
}
