using System;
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

        public bool TryParse(string value)
        {
            bool find = true;
            try
            {
                value = value.Trim();
                string Status = value.Trim().Substring(0, value.IndexOf(' '));
                string item = value.Remove(0, Status.Length);
                this.Status = Status;

                item = item.TrimStart(Array.Empty<char>());
                Status = item.Substring(0, item.IndexOf(' '));
                this.UsbType = Status;

                item = item.Remove(0, Status.Length);
                item = item.TrimStart(Array.Empty<char>());
                Status = item.Substring(0, item.IndexOf("USB\\")).TrimEnd(Array.Empty<char>());
                this.FriendlyName = Status;
            }
            catch
            {
                find = false;
            }
            return find;
        }
    }
}
