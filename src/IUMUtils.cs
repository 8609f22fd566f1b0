/*
 * Writes a new product name into the IUM registry.xml file under the product data folder. It logs
 * a warning and changes nothing when that file is missing.
 */
using System.IO;
using System.Xml;
using Intel.SBA.Common;

namespace Intel.SBA.Utils
{
    public static class IUMUtils
    {
        /// <summary>
        /// Sets every ProductName element of the IUM registry.xml to the given name.
        /// </summary>
        public static void ChangeTheProductNameInsideRegistryXML(string name)
        {
            string path = Path.Combine(GlobalApplicationInfo.ApplicationDataPath, "IUM", "registry.xml");
            if (!File.Exists(path))
            {
                SbaLogger.Instance.Warning("IUM registry file not found: " + path);
                return;
            }

            var document = new XmlDocument();
            document.Load(path);
            // Matches ProductName elements at any depth. If there are none, the document is still
            // saved back.
            foreach (XmlNode node in document.GetElementsByTagName("ProductName"))
            {
                node.InnerText = name;
            }
            document.Save(path);
            SbaLogger.Instance.Info("Product name set to " + name + " in " + path);
        }
    }
}
