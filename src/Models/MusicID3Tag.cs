/*
 * Two shapes for the fixed ID3v1 tag held in the last 128 bytes of an audio file: MusicID3Tag
 * holds raw byte fields sized 3+30+30+30+4+30+1 = 128 for reading straight from the stream, and
 * MusicFileTags holds the decoded text.
 */
namespace MusicApp.Models
{
    public class MusicID3Tag
    {
        public byte[] TAGID = new byte[3];
        public byte[] Title = new byte[30];
        public byte[] Artist = new byte[30];
        public byte[] Album = new byte[30];
        public byte[] Year = new byte[4];
        public byte[] Comment = new byte[30];
        public byte[] Genre = new byte[1];
    }

    public class MusicFileTags
    {
        public string TAGID { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Year { get; set; }
        public string Comment { get; set; }
        public string Genre { get; set; }
    }
}
