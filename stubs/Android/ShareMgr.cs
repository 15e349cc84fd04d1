// Stand-in of the Java class cn.sharesdk.onekeyshare.ShareMgr (the ShareSDK share plug-in): each share is
// recorded instead of being posted.
using System.Collections.Generic;

namespace cn.sharesdk.onekeyshare
{
    public class ShareMgr
    {
        /// <summary>
        /// Each share: the image path and the text.
        /// </summary>
        public static List<KeyValuePair<string, string>> s_shared = new List<KeyValuePair<string, string>>();

        public static void ScreenShotShare(string imagePath, string text)
        {
            s_shared.Add(new KeyValuePair<string, string>(imagePath, text));
        }
    }
}
