/*
 * Splits one line of text about a USB device into its status, its type and its friendly name.
 */
using System.Collections.Generic;

namespace PAdESClientSideSigner
{
    /// <summary>
    /// USB kulcs pormai
    /// </summary>
    public class UsbKeyDevice
    {
        /// <summary>
        /// Eszköz státusz
        /// </summary>
        public string Status { get; private set; }

        /// <summary>
        /// USB típusa
        /// </summary>
        public string UsbType { get; private set; }
        /// <summary>
        /// USB megnevezése
        /// </summary>
        public string FriendlyName { get; private set; }

        /// <summary>
        /// Expects the status, a space, the type, a space, and then the name followed by "USB\". A
        /// missing part makes IndexOf return -1, so Substring throws, the catch returns false, and
        /// any property set before that point keeps its new value. Example: "OK DiskDrive My Key
        /// USB\VID" gives OK, DiskDrive and "My Key".
        /// </summary>
        public bool TryParse(string value)
        {
            bool find = true;
            try
            {
                value = value.Trim();
                string part = value.Substring(0, value.IndexOf(' '));
                string item = value.Remove(0, part.Length);
                this.Status = part;

                item = item.TrimStart();
                part = item.Substring(0, item.IndexOf(' '));
                this.UsbType = part;

                item = item.Remove(0, part.Length);
                item = item.TrimStart();
                part = item.Substring(0, item.IndexOf("USB\\")).TrimEnd();
                this.FriendlyName = part;
            }
            catch
            {
                find = false;
            }
            return find;
        }
    }
}
