/*
 * Holds advanced search input: a text string plus four plain integer settings, none of them
 * validated.
 */
namespace MusicApp.Models
{
    public class AdvSearchModel
    {
        public string SearchText { get; set; }
        public int SearchIn { get; set; }
        public int Style { get; set; }
        public int Tempo { get; set; }
        public int Rating { get; set; }
    }
}
