/*
 * Defines the object tree that XmlSerializer reads from and writes to an XML document whose root
 * element is elogak. Browser settings, credentials and database connection values sit directly on
 * the root. Nested data hangs under Step01, which holds repeated itm01 entries; each of those
 * holds repeated mhniaia entries, and each of those holds repeated agorasths entries.
 */
using System;

namespace sElogak
{
    [System.Xml.Serialization.XmlType(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("elogak", Namespace = "", IsNullable = false)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [Serializable]
    public class elgak
    {
        public string mBrowser { get; set; }
        /// <summary>
        /// Read as an unsigned 16-bit number, so the element must hold an integer from 0 to 65535
        /// or deserialization fails.
        /// </summary>
        public ushort mSpeed { get; set; }
        public bool mCloseOnComplete { get; set; }

        public string mUsername { get; set; }
        public string mPassword { get; set; }
        public string mDBServerName { get; set; }

        public string mDBName { get; set; }
        public string mDBUserName { get; set; }
        public string mDBPassword { get; set; }
        /// <summary>
        /// Optional address of the portal's start page; when absent the portal's own address is used.
        /// </summary>
        public string mStartPage { get; set; }

        public Step01 Step01 { get; set; }

    }

    public class Step01
    {
        /// <summary>
        /// XmlElement makes each itm01 a repeated child of Step01 with no wrapper element; the same
        /// holds for mhniaia and agorasths below.
        /// </summary>
        [System.Xml.Serialization.XmlElement("itm01")]
        public Step01Itm01[] itm01 { get; set; }
    }

    public class Step01Itm01
    {
        public string etos { get; set; }
        public string trimhno { get; set; }

        [System.Xml.Serialization.XmlElement("mhniaia")]
        public Step01Itm01Mhniaia[] mhniaia { get; set; }
    }

    public class Step01Itm01Mhniaia
    {

        public string mhnas { get; set; }
        public string proion { get; set; }

        /// <summary>
        /// Kept as text, so the serializer accepts any content here without numeric checks, unlike
        /// mSpeed.
        /// </summary>
        public string posothta { get; set; }
        public string arithmos_zvvn { get; set; }

        public string protos_agorasths { get; set; }
        public string mh_bio { get; set; }

        public string bio { get; set; }

        public string posothta_meta { get; set; }

        public string neara_zva { get; set; }



        public string oikiakh { get; set; }
        public string katastrofh { get; set; }

        [System.Xml.Serialization.XmlElement("agorasths")]
        public Step01Itm01MhniaiaAgorasths[] agorasths { get; set; }
    }


    public class Step01Itm01MhniaiaAgorasths
    {
        public string afm_agorasth { get; set; }
        public string bio { get; set; }
        public string posothta { get; set; }

        public string axia { get; set; }

    }

}
