using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Xml.Serialization;
using PAdESClientSideSigner.Logger;
using PAdESClientSideSigner.Logger.Entities;
using PAdESClientSideSigner.Model;
using ServiceReference1;

namespace PAdESClientSideSigner;

internal class Program
{
    public static void Main(string[] args)
    {
    }

    public static void ListAll(string fileNev)
    {
        var str = File.ReadAllText(fileNev);
        var padesSigner = new PadesSigner();

        // el kell dönteni hogy USB ot vagy MELVOLIN ot listáztatunk?
        var error = "";
        if (str == "ListAllUSBCert")
        {
            Console.WriteLine(padesSigner.ListAllUSBCert(ref error));
        }
        else
        {
            var someList    = padesSigner.ListAllCert(ref error);
            XmlRootAttribute xRoot = null;
            xRoot = new XmlRootAttribute();
            xRoot.ElementName = "Parameters";
            xRoot.IsNullable = true;

            var x1 = new XmlSerializer(typeof(List<MELVOLINCert>), xRoot);
            var sw = new StringWriter();
            x1.Serialize(sw, someList);
            Console.WriteLine(sw.ToString());
        }
    }
}
