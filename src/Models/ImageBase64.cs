/*
 * Keeps icon image data embedded as base64 text in static string fields, grouped in an Icons
 * region.
 */
namespace MusicApp.Models
{
    public partial class ImageBase64
    {
        #region  Icons
        /// <summary>
        /// Public, static and not readonly, so it is set when the class is first used but any code
        /// can replace it; callers must decode the base64 to bytes before building an image from
        /// it.
        /// </summary>
        public static string ImgStartUnselected = "iVBORw0KGgoAAAANSUhEUgAAABgAAAAYCAYAAADgdz34AAAABmJLR0QA/wD/AP+gvaeTAAAC0klEQVRIia2WwWtVRxTGf+e+95JFjN4HvochlrgpBUuzUNBS3QnpQt1oC266bG1BsbhxGf0HuqnuXAQ37roppVDoTruztAtdVAW1i1hmbmfmRQM1vPlc5EatviQ3kAOXy535vvOdc+Yc5sIWzKd02Kd0aCuc9lbAZM4DAr5oSrGmwKdLS/32MD8BLLdbM/0dO5424RVNBTo5fw2MA2Ot4fDLprxGApI6kr569Z35RlJn2wT+TekU2DTG3fqZWl3bJoEsOw8g6XtJVwGy2bkm3E0P2cV4wLA7QMwv/nsPoBgb/xsohQ72yvL3jfjtKsY5mb2vTM+MHmhKZj0TPWAK2AkgY6Hf7z8DcCktmPjWsDs+pgGwKMOZ5MAWJZwVOJPutzNUllkwY2otKdP/gngBcsKurS0Irhn2GahXB7DTxAdrBTEDMovZOGkAIYSZYVH8hPgQGGJcxOyXds7/lGUZNipBCKEctlp7kOYQ3wEtjLutnI93u93Hr2vt3KSL6Wcfk3xMz9xgcGLDw3nDqhjnfExplTv4NYRQjgRKGvMh3ahFVlyMZzdz7mI862Na8THJh3RD0tiGBEnmQrpSi8jHeGk9rI/x0hrOhXRF0jtd+c4cmJl63V3zQtcBZNZfN5h6T+h6r7tr3uyt9hgl8EoI2wdg2W6ti8n5do2dWQ8zUkBSCzgMMOwUvwF4vzxdxXSziumm98vTq3ud2zXl45rTTMDFOAtMAg/6ExNVFdIF2iv3BGcEZ2iv/OVCujyYmIjAQ2DSxfjRKF8jL5yiKD5BIGy5ioM/MfbXuf2w+rZTZsx34+BzmT03RFEUR4A/GmVg4iiAodna+YNsHN9dlqd3l+Vp0DHEPYz9hmZrzpFRvkaaj+lJ3X7PXUiX70vjb2MkdaqQLviYlmrso2bO/fJ0PTQ/hhD2NcLXw1lV1d7NBVI6VMU41yiaN6xK6dOt/nFsi70EoAWV/3ok3Q4AAAAASUVORK5CYII=";
        #endregion
    }
}
