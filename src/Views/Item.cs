/*
 * Holds a plain record pairing a number with a text description.
 */
namespace MusicApp.Views
{
    public class Item
    {
        public int SrNo { get; set; }
        public string Description { get; set; }
    }
}
