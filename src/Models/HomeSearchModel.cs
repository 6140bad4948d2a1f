namespace MusicApp.Models
{
    /// <summary>
    /// One row of HomeView's quick search: a song (IsAlbum 0) or an album (IsAlbum 1).
    /// </summary>
    public class HomeSearchModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public int IsAlbum { get; set; }
    }
}
