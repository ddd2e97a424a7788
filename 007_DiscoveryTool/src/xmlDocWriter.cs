/*
 * Builds an XML report of the scan in memory and saves it to a file in a given directory. writeDoc
 * creates the static XmlDocument that the private Write helpers use to create nodes, so they only
 * work inside writeDoc after that assignment. It then appends a System root holding basic
 * application info, hardware inventory, ME firmware details and risk status, in that order. Values
 * come from static OsData, VproData.MeDriver and BizLogic members, and failures are printed to the
 * console rather than thrown.
 */
using DiscoveryTool.DataAccess;
using System;
using System.Reflection;
using System.Xml;
using System.IO;

namespace DiscoveryTool
{
    public class xmlDocWriter
    {
        /// <summary>
        /// Replaced on every writeDoc call; the helpers read it instead of taking it as a
        /// parameter.
        /// </summary>
        static XmlDocument doc;

        public static void writeDoc(String path, DateTime date)
        {
            try
            {
                doc = new XmlDocument();
                XmlNode dec = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.AppendChild(dec);
                XmlNode system = doc.CreateElement("System");
                doc.AppendChild(system);

                // Write base info
                WriteBaseInfo(system);
                
                // Write hardware information
                XmlNode sysInfo = doc.CreateElement("Hardware_Inventory");
                system.AppendChild(sysInfo);
                WriteHwInventory(sysInfo);

                // Write Me Information
                sysInfo = doc.CreateElement("ME_Firmware_Information");
                system.AppendChild(sysInfo);
                WriteMeInventory(sysInfo);
                
                //System Status
                sysInfo = doc.CreateElement("System_Status");
                system.AppendChild(sysInfo);
                WriteStatus(sysInfo);

                // The name joins the computer name with the date parameter, formatted as
                // year-month-day-hour-minute-second separated by hyphens, and uses a backslash as
                // the path separator.
                string xmlPath = path + "\\SA-00086-" + OsData.ComputerName + "-" + date.ToString("yyyy-MM-dd-HH-mm-ss") +".xml";
                // The directory is checked only after the whole document is built; if it is
                // missing, nothing is saved and only a message is printed.
                if (!Directory.Exists(path))
                {
                    Console.WriteLine(String.Format("The path specified does not exist {0}", path));
                }
                else
                {
                    Console.WriteLine(String.Format("Saving results in: {0}", xmlPath));
                    doc.Save(xmlPath);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from Save or from a helper without its own handler,
                // ends the run with a console message and no file.
                Console.WriteLine(String.Format("Exception while writing xml data. {0}", e.Message));
            }
        }

        private static void WriteBaseInfo(XmlNode SystemInfo)
        {
            XmlNode basicInfo = doc.CreateElement("Application_Name");
            basicInfo.AppendChild(doc.CreateTextNode("INTEL-SA-00086 Discovery Tool"));
            SystemInfo.AppendChild(basicInfo);

            basicInfo = doc.CreateElement("Application_Version");
            basicInfo.AppendChild(doc.CreateTextNode(Assembly.GetExecutingAssembly().GetName().Version.ToString()));    
            SystemInfo.AppendChild(basicInfo);

            basicInfo = doc.CreateElement("Computer_Name");
            basicInfo.AppendChild(doc.CreateTextNode(OsData.ComputerName));
            SystemInfo.AppendChild(basicInfo);

            basicInfo = doc.CreateElement("Scan_Date");
            // Uses the current time when the node is made, not the date passed to writeDoc, so it
            // can differ from the timestamp in the file name.
            basicInfo.AppendChild(doc.CreateTextNode(DateTime.Now.ToString()));
            SystemInfo.AppendChild(basicInfo);
        }

        private static void WriteHwInventory(XmlNode SectionInfo)
        {
            XmlNode basicClassNode = doc.CreateElement("Computer_Manufacturer");
            basicClassNode.AppendChild(doc.CreateTextNode(OsData.ComputerManufacturer));
            SectionInfo.AppendChild(basicClassNode);

            basicClassNode = doc.CreateElement("Computer_Model");
            basicClassNode.AppendChild(doc.CreateTextNode(OsData.ComputerModel));
            SectionInfo.AppendChild(basicClassNode);

            basicClassNode = doc.CreateElement("OperatingSystem");
            basicClassNode.AppendChild(doc.CreateTextNode(OsData.OsVersion));
            SectionInfo.AppendChild(basicClassNode);

            basicClassNode = doc.CreateElement("Processor");
            basicClassNode.AppendChild(doc.CreateTextNode(OsData.CpuBrandstring));
            SectionInfo.AppendChild(basicClassNode);
        }

        private static void WriteMeInventory(XmlNode sectionInfo)
        {
            // The local handler lets System_Status still be written if reading driver data throws;
            // nodes appended before the failure stay in the document.
            try
            {

                XmlNode me = doc.CreateElement("Driver_Installed");
                me.AppendChild(doc.CreateTextNode(VproData.MeDriver.DriverAvailable.ToString()));
                sectionInfo.AppendChild(me);

                me = doc.CreateElement("FW_Version");
                // Unknown is written when either the versions object or its operational version is
                // null.
                me.AppendChild(doc.CreateTextNode(((VproData.MeDriver.FwVersions != null) && (VproData.MeDriver.FwVersions.OperationalFwVersion != null)) ? VproData.MeDriver.FwVersions.OperationalFwVersion.ToString() : "Unknown"));
                sectionInfo.AppendChild(me);

                // Unlike FW_Version, a missing recovery version leaves the element out entirely
                // instead of writing Unknown.
                if (VproData.MeDriver.FwVersions != null && VproData.MeDriver.FwVersions.RecoveryFwVersion != null)
                {
                    me = doc.CreateElement("FW_Recovery_Version");
                    me.AppendChild(doc.CreateTextNode(VproData.MeDriver.FwVersions.RecoveryFwVersion.ToString()));
                    sectionInfo.AppendChild(me);
                }

                me = doc.CreateElement("SVN");
                // A negative SVN is written as Unknown.
                me.AppendChild(doc.CreateTextNode(VproData.MeDriver.SVN >= 0 ? VproData.MeDriver.SVN.ToString() : "Unknown"));
                sectionInfo.AppendChild(me);

                me = doc.CreateElement("Platform");
                me.AppendChild(doc.CreateTextNode(VproData.MeDriver.FwPlatformType.ToString()));
                sectionInfo.AppendChild(me);
            }
            catch (Exception e)
            {
                Console.WriteLine(String.Format("WriteMeInventory: {0} ", e.Message));
            }
        }

        private static void WriteStatus(XmlNode sectionInfo)
        {
            XmlNode status = doc.CreateElement("System_Risk");
            // The integer value of currentRisk indexes riskFullnames, so each risk value needs an
            // entry at that position.
            status.AppendChild(doc.CreateTextNode(DiscoveryTool.BizLogic.riskFullnames[(int)DiscoveryTool.BizLogic.currentRisk]));
            sectionInfo.AppendChild(status);
            
            // Re-key elements are skipped for NOT_RELEVANT and REKEY_STATUS_ERROR. Any other
            // status means a re-key is needed unless its integer value is 0, and in that case the
            // numeric value is also written as REKEY_ERROR_value.
            if (BizLogic.ReKeyStatus.NOT_RELEVANT != BizLogic.reKeyStatus &&
                BizLogic.ReKeyStatus.REKEY_STATUS_ERROR != BizLogic.reKeyStatus)
            {
                status = doc.CreateElement("Re-Key_needed");
                bool isRekeyRequired = (0 != (int)BizLogic.reKeyStatus);
                status.AppendChild(doc.CreateTextNode(isRekeyRequired ? "True" : "False"));
                sectionInfo.AppendChild(status);

                if (isRekeyRequired)
                {
                    status = doc.CreateElement("REKEY_ERROR_value");
                    status.AppendChild(doc.CreateTextNode(String.Format("{0}", (int)DiscoveryTool.BizLogic.reKeyStatus)));
                    sectionInfo.AppendChild(status);
                }
            }

            // Appended as an empty element with no text.
            status = doc.CreateElement("System_Exposure");
            sectionInfo.AppendChild(status);
        }
    }
}
