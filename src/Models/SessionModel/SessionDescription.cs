/*
 * Plain data holder pairing a session and a music item with a description and optional creation
 * and update timestamps.
 */
using System;

namespace MusicApp.Models.SessionModel
{
    public class SessionDescription
    {
        public int SessionId { get; set; }
        public string MusicId { get; set; }
        public string SessionDesc { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
