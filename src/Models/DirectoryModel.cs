/*
 * Plain data holder pairing a directory name with an integer IsFile value.
 */
namespace MusicApp.Models
{
    public class DirectoryModel
    {        
      public string DirectoryName { get; set; }
      public int IsFile { get; set; }      
    }
}
