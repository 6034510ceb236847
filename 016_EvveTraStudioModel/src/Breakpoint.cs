/*
 * Holds a pair of integer coordinates, X and Y.
 */
namespace EvveTra.Studio.Model
{
    public class Breakpoint
    {
        public int X { get; set; }

        public int Y { get; set; }
    }
}
