using System;
using System.IO;
using System.Resources;
using System.Xml;

namespace Business
{
    /// <summary>
    /// Builds the status file with every screen set to "None". The document and the items element
    /// are shared static state, so calls must not overlap.
    /// </summary>
    public static class SimpleTapBusiness
    {
        // Create a new XmlDocument
        static XmlDocument xmlDocument;
        static String APPDATA_LORRILIA = @"\LSC\Local Store\";
        static String LORRILIA_STATUS_FILE = @"lorriliaStatus.xml";
        static XmlElement itemElement;

        public static void CreateSimpleTapXML()
        {
            //Creating the XML
            xmlDocument = new XmlDocument();

            //Creating the Declaration
            XmlDeclaration xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", String.Empty);

            //Creating the headers of the XML document
            XmlElement xmlElement = xmlDocument.DocumentElement;
            // DocumentElement is still null at this point, so the declaration becomes the first
            // child of the document.
            xmlDocument.InsertBefore(xmlDeclaration, xmlElement);

            //Add items element
            itemElement = xmlDocument.CreateElement("items");

            //Add nodes
            CreateNode("hardDriveScreen", "Storage devices", "None");
            CreateNode("memoryScreen", "Memory", "None");
            CreateNode("backupScreen", "Backup", "None");
            CreateNode("latestUpdatesScreen", "Software updates", "None");
            CreateNode("virusScreen", "Virus protection", "None");
            CreateNode("firewallScreen", "Firewall", "None");
            CreateNode("hardwareCheckScreen", "Hardware scan", "None");
            CreateNode("deviceManagerScreen", "Device manager", "None");
            CreateNode("warrantyScreen", "Warranty", "None");

            //Save changes
            DirectoryInfo Dir = new DirectoryInfo(Environment.GetEnvironmentVariable("APPDATA")+APPDATA_LORRILIA);
            // Save does not create missing folders, so the folder under APPDATA is created first.
            if (!Dir.Exists)
            {
                Dir.Create();
            }
            // An existing status file is overwritten.
            xmlDocument.Save(System.Environment.GetEnvironmentVariable("APPDATA") + APPDATA_LORRILIA + LORRILIA_STATUS_FILE);
        }

        /// <summary>
        /// Create XmlElement
        /// </summary>
        /// <param name="id"></param>
        /// <param name="label"></param>
        /// <param name="status"></param>
        private static void CreateNode(String id, String label, String status)
        {
            XmlElement item = xmlDocument.CreateElement("item");
            item.SetAttribute("id", id);
            item.SetAttribute("label", label);
            item.SetAttribute("status", status);
            itemElement.AppendChild(item);
            // The items element is appended again on every call. Because it is already in the
            // document, it is moved rather than duplicated, so the document keeps a single root.
            xmlDocument.AppendChild(itemElement);
        }

    }
}
