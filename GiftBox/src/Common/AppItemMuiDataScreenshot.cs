/*
 * Holds two settable strings, URL and Narrator, with no validation or defaults.
 */
using System;
using System.Xml.Serialization;

namespace GiftBox.Common
{

    public class AppItemMuiDataScreenshot
    {

        public String URL { get; set; }

        public String Narrator { get; set; }
    }
}
