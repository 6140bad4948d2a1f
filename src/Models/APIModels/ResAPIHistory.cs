/*
 * An API response that also carries a list of song share records.
 */
using System.Collections.Generic;

namespace MusicApp.Models.APIModels
{
    public class ResAPIHistory : ResAPI
    {
        public List<ReqSongShareHistory> history { get; set; }
    }
}
