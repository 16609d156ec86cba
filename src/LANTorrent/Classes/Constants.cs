/*
 * Fixed web addresses used by the windows: the publisher's site, the product page, a donation
 * link, and a download URL format.
 */
namespace LANTorrent.Classes
{
    public class Constants
    {
        public const string URL_ProductHomePage = @"http://www.vendor-site.example/Free/LANTorrent";
        public const string URL_GalbeFen = "http://www.vendor-site.example";
        /// <summary>
        /// The {0} placeholder takes the download id through string.Format.
        /// </summary>
        public const string URLFormat_downloadURL = @"http://www.vendor-site.example/Partial/ProductDownloadGuid?downloadId={0}";
        public const string URL_Donate = "https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID";
    }
}
