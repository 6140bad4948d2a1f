/*
 * Supplies shared helpers: the audio extension list, with or without a leading wildcard, and a
 * rotation for an image read from its orientation metadata, which the caller can apply to show the
 * picture upright.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace MusicApp.Models
{
    /* This class is a collection of some of the common utilities which can be used accross the application */
    public class LibUtility
    {
        //This function will return the list of all the supported audio extensions.
        public static List<string> GetAllSupportedAudioExtensions(bool shouldReturnOnlyFormatText = false)
        {
            try
            {
                // The false default returns search patterns such as "*.mp3" for file filtering,
                // while true returns only the bare extensions.
                if (shouldReturnOnlyFormatText)
                {
                    return new List<string>() { ".mp3", ".wav", ".m4a" };
                }
                else
                {
                    return new List<string>() { "*.mp3", "*.wav", "*.m4a" };
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        public static Rotation ImageExifRotate(string imgPath)
        {
            int orientationKey = 274;
            Rotation _imgRotation = Rotation.Rotate0;
            // The file must already exist, and errors from opening it occur outside the try, so
            // they reach the caller.
            using (System.IO.FileStream stream = new System.IO.FileStream(imgPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                try
                {

                    // The stream is parsed with embedded color management on and image-data
                    // validation off.
                    using (var img = System.Drawing.Image.FromStream(stream, true, false))
                    {
                        //Checking if the key exist inside the image. 
                        if (!img.PropertyIdList.Contains(orientationKey))
                        {
                             // Images without the orientation property need no turn.
                             return Rotation.Rotate0;
                        }
                        // The value's first two bytes are read as an unsigned 16-bit number;
                        // values other than 3 to 8 leave Rotate0.
                        int orientationValue = BitConverter.ToUInt16(img.GetPropertyItem(orientationKey).Value, 0);

                        if (orientationValue == 3 || orientationValue == 4)
                        {
                            _imgRotation = Rotation.Rotate180;
                        }
                        else if (orientationValue == 5 || orientationValue == 6)
                        {
                            // For example, a stored value of 6 yields Rotate90.
                            _imgRotation = Rotation.Rotate90;
                        }
                        else if (orientationValue == 7 || orientationValue == 8)
                        {
                            _imgRotation = Rotation.Rotate270;
                        }
                    }

                }
                catch (ArgumentException) { }

            }

            return _imgRotation;
        }
    }
}
