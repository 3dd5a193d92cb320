/*
 * Holds certificate details as strings and turns them into one text record in which every value is
 * Base64 of its UTF-16 bytes. Every property simply stores what it is given, except
 * SubjectSimpleName, which keeps only the CN part of a distinguished name. Serialize reads all
 * nine fields, so each one must be set before it is called.
 */
using System;
using System.Linq;
using System.Text;

namespace PAdESClientSideSigner.Model
{
    public sealed class MELVOLINCert
    {
        /// <summary>
        /// All these fields start as null, and Serialize throws ArgumentNullException from
        /// Encoding.GetBytes if any of them is still null.
        /// </summary>
        private string issuerSimpleName, issuerDistinguishedName, serialNumber, subjectSimpleName, subjectDistinguishedName, fromDate, toDate;
        private string storeType, storeName;

        public string StoreName { get => storeName; set => storeName = value; }
        public string StoreType { get => storeType; set => storeType = value; }
        public string ToDate { get => toDate; set => toDate = value; }
        public string FromDate { get => fromDate; set => fromDate = value; }
        public string SubjectSimpleName
        {
            get => subjectSimpleName;
            set
            {
                var val = value;
                // Any non-empty value goes through the cut; an empty string is stored unchanged,
                // and a null value throws at Length. Example: "O=Org, CN=Signer, C=HU" has CN at
                // 7, giving "CN=Signer, C=HU", and the cut at the comma leaves "CN=Signer". A
                // value with no CN keeps everything up to its first comma.
                if(val.Length > 0 || val.Contains("CN"))
                {
                    int pos = value.IndexOf("CN");
                    val = value.Substring(pos > 0 ? pos : 0);
                    pos = val.IndexOf(',');
                    val = val.Substring(0, (pos > 0 ? pos : val.Length));
                }
                subjectSimpleName = val;             
            }
        }
        public string SubjectDistinguishedName
        {
            get => subjectDistinguishedName;
            set
            {
                subjectDistinguishedName = value;
            }
        }
        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                serialNumber = value;
            }
        }


        public string IssuerDistinguishedName
        {
            get => issuerDistinguishedName;
            set
            {
                issuerDistinguishedName = value;
            }
        }

        public string IssuerSimpleName
        {
            get => issuerSimpleName;
            set
            {
                issuerSimpleName = value;
            }
        }

        /// <summary>
        /// Writes keys in single quotes and adds the separator after every field, the last one
        /// included. An empty value encodes to an empty string, so its entry reads 'Key':''. The
        /// encoding keeps quotes and separators inside values from breaking the record.
        /// </summary>
        public string Serialize(string separator = ",")
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            sb.Append("\'StoreType\':\'" + Convert.ToBase64String(Encoding.Unicode.GetBytes(storeType)) + "\'" + separator);
            sb.Append("\'StoreName\':\'" + Convert.ToBase64String(Encoding.Unicode.GetBytes(storeName)) + "\'" + separator);
            sb.Append("\'SerialNumber\':\'" + Convert.ToBase64String(Encoding.Unicode.GetBytes(serialNumber)) + "\'" + separator);
            sb.Append("\'IssuerSimpleName\':\'" + Convert.ToBase64String(Encoding.Unicode.GetBytes(issuerSimpleName)) + "\'" + separator);
            sb.Append("\'IssuerDistinguishedName\':\'" + Convert.ToBase64String(Encoding.Unicode.GetBytes(issuerDistinguishedName)) + "\'" + separator);
            sb.Append("\'SubjectSimpleName\':\'" + Convert.ToBase64String(Encoding.Unicode.GetBytes(subjectSimpleName)) + "\'" + separator);
            sb.Append("\'SubjectDistinguishedName\':\'" + Convert.ToBase64String(Encoding.Unicode.GetBytes(SubjectDistinguishedName)) + "\'" + separator);
            sb.Append("\'FromDate\':\'" + Convert.ToBase64String(Encoding.Unicode.GetBytes(fromDate)) + "\'" + separator);
            sb.Append("\'ToDate\':\'" + Convert.ToBase64String(Encoding.Unicode.GetBytes(toDate)) + "\'" + separator);
            sb.Append("}");

            return sb.ToString();
        }

    }
}
