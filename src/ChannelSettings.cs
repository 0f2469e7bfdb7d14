/*
 * Reads a service's listening port from a small XML settings file in a shared data folder, and for
 * some services a timeout in seconds as well, repairing or recreating the file as it goes. Each
 * public static method follows the same path. It presets its out values to defaults from
 * Constants, opens an event-log source named after the caller's application, then loads the file
 * and checks each element, writing corrected values back. A file that cannot be parsed or lacks a
 * Settings root is deleted, and a fresh default file is written whenever none exists at the end.
 * Values come from the file only when they pass range checks. I/O or permission errors while
 * loading or saving are not caught and leave the method.
 */
using System;
using System.IO;
using System.Xml;

namespace IxmeZo.Utility.ServerUtil
{
    /// <summary>
    /// Holds only static methods with no shared state, so every call reads its file anew and
    /// nothing is cached between calls.
    /// </summary>
    public class ChannelSettings
    {
        /// <summary>
        /// On return portNum is the file's Port value when it parses to 1 through MAX_PORT_NUM
        /// (65535). In every other case it is STORAGE_UTILITY_SERVICE_PORT, including a missing,
        /// unreadable, deleted or just-created file.
        /// </summary>
        public static void GetStorageUtilityChannelSettings(string appName, out int portNum)
        {
            // Assigned first so the out parameter already holds the default on every path that
            // never reaches a valid Port element.
            portNum = Constants.STORAGE_UTILITY_SERVICE_PORT;

            // CreateLog registers appName as an Application-log source if needed. If that is
            // refused for lack of rights, every later Write on this logger does nothing, so the
            // repairs below still happen but go unreported.
            EventLogger evt_logger = new EventLogger();
            evt_logger.CreateLog(appName);

            // Construct the path to the known file
            string configFile = Constants.STR_SETTING_FILES_DIR + "\\" + Constants.STR_STORAGE_UTILITY_FILE;

            // Attempt to use the config file
            bool modified = false;

            // This check covers reading and repair. A second check at the end runs afterwards, so
            // a file deleted here as unparseable is recreated with defaults during the same call.
            if (File.Exists(configFile))
            {
                try
                {
                    // Try to parse the content of the config file
                    XmlDocument storageDoc = new XmlDocument();
                    // Load throws XmlException for malformed content, which the outer catch
                    // handles by deleting the file; other exceptions from Load are not caught here
                    // and reach the caller.
                    storageDoc.Load(configFile);

                    // The XPath is absolute, so it matches only when the document's root element
                    // is named Settings. A well-formed file with any other root yields null and is
                    // treated as invalid content.
                    System.Xml.XmlNode selectNode = storageDoc.DocumentElement.SelectSingleNode("/Settings");
                    //Delete the file if it doesn't contain Settings element
                    if (selectNode == null)
                    {
                        try
                        {
                            // After a successful delete the final existence check recreates the
                            // file with defaults, and portNum keeps its default for this call.
                            File.Delete(configFile);
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and was deleted.", EventLogger.EventSeverity.EventWarning);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // The single-argument Write logs at Error severity rather than
                            // Warning. The file stays in place, so it is neither recreated nor
                            // read on this call and the same message recurs on the next one.
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and could not be deleted due to invalid permissions. Please remove it manually.");
                        }
                        catch (Exception ee)
                        {
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and could not be deleted. Please remove it manually. Error: " + ee.Message);
                        }
                    }
                    else
                    {

                        // Get the port
                        XmlNode portNode = selectNode.SelectSingleNode("Port");

                        // A missing Port element is added with the default value and flagged for
                        // saving; portNum already holds that default, so nothing else changes.
                        if (portNode == null)
                        {
                            // Create the node, setting it to the default value
                            portNode = storageDoc.CreateElement("Port");
                            portNode.InnerText = Constants.STORAGE_UTILITY_SERVICE_PORT.ToString();
                            // AppendChild returns the node it added, so portNode still refers to
                            // the same element, now attached under Settings.
                            portNode = selectNode.AppendChild(portNode);
                            modified = true;
                        }
                        else
                        {
                            // Parse the port number
                            int port = -1;
                            try
                            {
                                // int.Parse accepts surrounding whitespace and a leading sign, so
                                // " 8080 " reads as 8080. Empty or non-numeric text throws
                                // FormatException and values past the int range throw
                                // OverflowException; both are swallowed, leaving port at -1 so it
                                // fails the range check.
                                port = int.Parse(portNode.InnerText);
                            }
                            catch (Exception) { }

                            // Check if the port is valid
                            if (port >= 1 && port <= Constants.MAX_PORT_NUM)
                            {
                                // Assign the value
                                portNum = port;
                            }
                            else
                            {
                                // Fix the XML
                                evt_logger.Write("The config file '" + configFile + "' contained an invalid port value which has been corrected.", EventLogger.EventSeverity.EventWarning);
                                // Text of 70000 parses but exceeds 65535, and text of abc leaves
                                // port at -1; both are overwritten with the default while portNum
                                // keeps the default. The warning above is followed by a second one
                                // once the document is saved.
                                portNode.InnerText = Constants.STORAGE_UTILITY_SERVICE_PORT.ToString();
                                modified = true;
                            }
                        }

                        // Write the content out to disk
                        if (modified)
                        {
                            // Save rewrites the whole document once for all corrections made
                            // above. Because it runs only after a repair, a valid file is never
                            // rewritten.
                            storageDoc.Save(configFile);
                            evt_logger.Write("The config file '" + configFile + "' contained an invalid format which has been corrected.", EventLogger.EventSeverity.EventWarning);
                        }
                    }
                }
                catch (XmlException)
                {
                    // Failed to parse the content, so delete the file
                    try
                    {
                        // Same delete-then-recreate path as for a missing Settings root; a
                        // successful delete hands the work to the creation block below.
                        File.Delete(configFile);
                        evt_logger.Write("The config file '" + configFile + "' contained an invalid format which has been corrected.", EventLogger.EventSeverity.EventWarning);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // When the delete fails the unparseable file remains and the creation
                        // block is skipped because the file still exists. The same failure then
                        // recurs on every call until the file is removed.
                        evt_logger.Write("The config file '" + configFile + "' could not be parsed and could not be deleted due to invalid permissions. Please remove it manually.");
                    }
                    catch (Exception ee)
                    {
                        evt_logger.Write("The config file '" + configFile + "' could not be parsed or deleted. Please remove it manually. Error: " + ee.Message);
                    }
                }
            }

            // No config file was available, so create one now
            if (!File.Exists(configFile))
            {
                // Reached when no file existed at the start or the one found was deleted above.
                // Any failure here is logged, not thrown, and portNum still holds the default.
                try
                {
                    if (!Directory.Exists(Constants.STR_SETTING_FILES_DIR))
                    {
                        // CreateDirectory also creates any missing parent folders under the common
                        // application-data folder that STR_SETTING_FILES_DIR is built from.
                        Directory.CreateDirectory(Constants.STR_SETTING_FILES_DIR);
                    }

                    // Create the default, empty file
                    using (StreamWriter sw = File.CreateText(configFile))
                    {
                        // The text has no XML declaration but parses as a Settings root with one
                        // Port child, which is exactly what the reading path above expects, so the
                        // next call finds nothing to repair.
                        sw.WriteLine("<Settings>");
                        sw.WriteLine("  <Port>" + Constants.STORAGE_UTILITY_SERVICE_PORT + "</Port>");
                        sw.WriteLine("</Settings>");
                        sw.Close();
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    evt_logger.Write("Unable to create configuration file '" + configFile + "' due to insufficient privileges.");
                }
                catch (Exception ee)
                {
                    evt_logger.Write("Unable to create configuration file '" + configFile + "' due to error: " + ee.Message);
                }
            }
        }

        /// <summary>
        /// Resolves the transfer-queue port and timeout from its own file, with the same steps as
        /// GetStorageUtilityChannelSettings plus a Timeout element. Port and timeout are checked
        /// independently, so a bad value in one does not discard a good value in the other.
        /// </summary>
        public static void GetTransferQueueChannelSettings(string appName, out int portNum, out int timeOut)
        {
            // Both out values start at their defaults, and each is replaced only when its own
            // element passes validation.
            portNum = Constants.TRANSFER_QUEUE_SERVICE_PORT;
            timeOut = Constants.TRANSFER_QUEUE_TIMEOUT;

            EventLogger evt_logger = new EventLogger();
            evt_logger.CreateLog(appName);

            // Construct the path to the known file
            string configFile = Constants.STR_SETTING_FILES_DIR + "\\" + Constants.STR_TRANSFER_QUEUE_FILE;

            // Attempt to use the config file
            bool modified = false;

            // Each service keeps its own file in the shared settings folder, so repairs here never
            // touch the files read by the other methods.
            if (File.Exists(configFile))
            {
                try
                {
                    // Try to parse the content of the config file
                    XmlDocument transferDoc = new XmlDocument();
                    transferDoc.Load(configFile);

                    System.Xml.XmlNode selectNode = transferDoc.DocumentElement.SelectSingleNode("/Settings");
                    //Delete the file if it doesn't contain Settings element
                    if (selectNode == null)
                    {
                        try
                        {
                            File.Delete(configFile);
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and was deleted.", EventLogger.EventSeverity.EventWarning);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and could not be deleted due to invalid permissions. Please remove it manually.");
                        }
                        catch (Exception ee)
                        {
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and could not be deleted. Please remove it manually. Error: " + ee.Message);
                        }
                    }
                    else
                    {

                        // Get the port
                        XmlNode portNode = selectNode.SelectSingleNode("Port");

                        if (portNode == null)
                        {
                            // Create the node, setting it to the default value
                            portNode = transferDoc.CreateElement("Port");
                            portNode.InnerText = Constants.TRANSFER_QUEUE_SERVICE_PORT.ToString();
                            portNode = selectNode.AppendChild(portNode);
                            modified = true;
                        }
                        else
                        {
                            // Parse the port number
                            int port = -1;
                            try
                            {
                                port = int.Parse(portNode.InnerText);
                            }
                            catch (Exception) { }

                            // Check if the port is valid
                            if (port >= 1 && port <= Constants.MAX_PORT_NUM)
                            {
                                // Assign the value
                                portNum = port;
                            }
                            else
                            {
                                // Fix the XML
                                evt_logger.Write("The config file '" + configFile + "' contained an invalid port value which has been corrected.", EventLogger.EventSeverity.EventWarning);
                                // The element takes the default and the file is marked for saving;
                                // a Timeout repair below shares this single save.
                                portNode.InnerText = Constants.TRANSFER_QUEUE_SERVICE_PORT.ToString();
                                modified = true;
                            }
                        }
                        #region Timeout

                        // Timeout is read in whole seconds and sits beside Port under Settings.
                        // Other elements under Settings are left untouched and are kept when the
                        // document is saved.
                        XmlNode timeoutNode = selectNode.SelectSingleNode("Timeout");
                        if (timeoutNode == null)
                        {
                            // Create the node, setting it to the default value
                            timeoutNode = transferDoc.CreateElement("Timeout");
                            timeoutNode.InnerText = Constants.TRANSFER_QUEUE_TIMEOUT.ToString();
                            timeoutNode = selectNode.AppendChild(timeoutNode);
                            modified = true;
                        }
                        else
                        {
                            try
                            {
                                // Check if the timeout is valid
                                int time = int.Parse(timeoutNode.InnerText);
                                // The valid range is 1 to TRANSFER_QUEUE_MAX_TIMEOUT, which is
                                // Int32.MaxValue / 1000 = 2147483, so the largest accepted value
                                // times 1000 gives 2147483000 and still fits in an int. Zero or
                                // negative values are reset to the default here rather than
                                // meaning no timeout.
                                if (time < 1 || time > Constants.TRANSFER_QUEUE_MAX_TIMEOUT)
                                {
                                    // Unlike a bad port, an out-of-range timeout logs no warning
                                    // of its own; the only message is the generic one written when
                                    // the document is saved.
                                    timeoutNode.InnerText = Constants.TRANSFER_QUEUE_TIMEOUT.ToString();
                                    modified = true;
                                }
                                else
                                {
                                    // Assign the value
                                    timeOut = time;
                                }
                            }
                            catch (Exception)
                            {
                                // Reached on non-numeric or overflowing text, such as 60s or
                                // 99999999999. The element is reset to the default and timeOut
                                // keeps its default.
                                timeoutNode.InnerText = Constants.TRANSFER_QUEUE_TIMEOUT.ToString();
                                modified = true;
                            }
                        } 
                        #endregion

                        // Write the content out to disk
                        if (modified)
                        {
                            transferDoc.Save(configFile);
                            evt_logger.Write("The config file '" + configFile + "' contained an invalid format which has been corrected.", EventLogger.EventSeverity.EventWarning);
                        }
                    }
                }
                catch (XmlException)
                {
                    // Failed to parse the content, so delete the file
                    try
                    {
                        File.Delete(configFile);
                        evt_logger.Write("The config file '" + configFile + "' contained an invalid format which has been corrected.", EventLogger.EventSeverity.EventWarning);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // A file that can be neither parsed nor deleted is left alone and the
                        // creation block is skipped. portNum and timeOut stay at their defaults on
                        // every call until the file is removed.
                        evt_logger.Write("The config file '" + configFile + "' could not be parsed and could not be deleted due to invalid permissions. Please remove it manually.");
                    }
                    catch (Exception ee)
                    {
                        evt_logger.Write("The config file '" + configFile + "' could not be parsed or deleted. Please remove it manually. Error: " + ee.Message);
                    }
                }
            }

            // No config file was available, so create one now
            if (!File.Exists(configFile))
            {
                try
                {
                    if (!Directory.Exists(Constants.STR_SETTING_FILES_DIR))
                    {
                        Directory.CreateDirectory(Constants.STR_SETTING_FILES_DIR);
                    }

                    // Create the default, empty file
                    using (StreamWriter sw = File.CreateText(configFile))
                    {
                        sw.WriteLine("<Settings>");
                        sw.WriteLine("  <Port>" + Constants.TRANSFER_QUEUE_SERVICE_PORT + "</Port>");
                        // The default file carries both Port and Timeout, so a freshly created
                        // file passes every check above on the next call without being modified.
                        sw.WriteLine("  <Timeout>" + Constants.TRANSFER_QUEUE_TIMEOUT + "</Timeout>");
                        sw.WriteLine("</Settings>");
                        sw.Close();
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    evt_logger.Write("Unable to create configuration file '" + configFile + "' due to insufficient privileges.");
                }
                catch (Exception ee)
                {
                    evt_logger.Write("Unable to create configuration file '" + configFile + "' due to error: " + ee.Message);
                }
            }
        }

        /// <summary>
        /// Resolves the app-service port and timeout with the same logic as
        /// GetTransferQueueChannelSettings. Only the file name, the defaults and the
        /// APP_SERVICE_MAX_TIMEOUT bound differ.
        /// </summary>
        public static void GetAppServiceChannelSettings(string appName, out int portNum, out int timeOut)
        {
            portNum = Constants.APP_SERVICE_PORT;
            // timeOut is in seconds and defaults to APP_SERVICE_TIMEOUT, which is 60.
            timeOut = Constants.APP_SERVICE_TIMEOUT;

            EventLogger evt_logger = new EventLogger();
            evt_logger.CreateLog(appName);

            // Construct the path to the known file
            string configFile = Constants.STR_SETTING_FILES_DIR + "\\" + Constants.STR_APP_SERVICE_FILE;

            // Attempt to use the config file
            bool modified = false;

            if (File.Exists(configFile))
            {
                try
                {
                    // Try to parse the content of the config file
                    XmlDocument appDoc = new XmlDocument();
                    appDoc.Load(configFile);

                    System.Xml.XmlNode selectNode = appDoc.DocumentElement.SelectSingleNode("/Settings");
                    //Delete the file if it doesn't contain Settings element
                    if (selectNode == null)
                    {
                        try
                        {
                            File.Delete(configFile);
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and was deleted.", EventLogger.EventSeverity.EventWarning);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and could not be deleted due to invalid permissions. Please remove it manually.");
                        }
                        catch (Exception ee)
                        {
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and could not be deleted. Please remove it manually. Error: " + ee.Message);
                        }
                    }
                    else
                    {
                    
                        // Get the port
                        XmlNode portNode =  selectNode.SelectSingleNode("Port");

                        if (portNode == null)
                        {
                            // Create the node, setting it to the default value
                            portNode = appDoc.CreateElement("Port");
                            portNode.InnerText = Constants.APP_SERVICE_PORT.ToString();
                            portNode = selectNode.AppendChild(portNode);
                            modified = true;
                        }
                        else
                        {
                            // Parse the port number
                            int port = -1;
                            try
                            {
                                // Any parse failure leaves port at -1, which the range check below
                                // treats exactly like an out-of-range number.
                                port = int.Parse(portNode.InnerText);
                            }catch(Exception) {}

                            // Check if the port is valid
                            if (port >= 1 && port <= Constants.MAX_PORT_NUM)
                            {
                                // Assign the value
                                portNum = port;
                            }
                            else
                            {
                                // Fix the XML
                                evt_logger.Write("The config file '" + configFile + "' contained an invalid port value which has been corrected.", EventLogger.EventSeverity.EventWarning);
                                portNode.InnerText = Constants.APP_SERVICE_PORT.ToString();
                                modified = true;
                            }
                        }

                        // Get the timeout
                        XmlNode timeoutNode = selectNode.SelectSingleNode("Timeout");
                        if (timeoutNode == null)
                        {
                            // Create the node, setting it to the default value
                            timeoutNode = appDoc.CreateElement("Timeout");
                            // A Timeout added here alongside a repaired Port still needs only the
                            // single save below, since both set the same modified flag.
                            timeoutNode.InnerText = Constants.APP_SERVICE_TIMEOUT.ToString();
                            timeoutNode = selectNode.AppendChild(timeoutNode);
                            modified = true;
                        }
                        else
                        {
                            try
                            {
                                // Check if the timeout is valid
                                int time = int.Parse(timeoutNode.InnerText);
                                // APP_SERVICE_MAX_TIMEOUT is also Int32.MaxValue / 1000. Text of 0
                                // or 3000000 fails this test and is rewritten to 60, while 120 is
                                // accepted and returned as timeOut.
                                if (time < 1 || time > Constants.APP_SERVICE_MAX_TIMEOUT)
                                {
                                    timeoutNode.InnerText = Constants.APP_SERVICE_TIMEOUT.ToString();
                                    modified = true;
                                }
                                else
                                {
                                    // Assign the value
                                    timeOut = time;
                                }
                            }
                            catch (Exception)
                            {
                                // Parse failures get the same reset as out-of-range values, with
                                // no separate warning.
                                timeoutNode.InnerText = Constants.APP_SERVICE_TIMEOUT.ToString();
                                modified = true;
                            }
                        }

                        // Write the content out to disk
                        if (modified)
                        {
                            // A file that only gained a missing element is still reported as
                            // having an invalid format once it is saved.
                            appDoc.Save(configFile);
                            evt_logger.Write("The config file '" + configFile + "' contained an invalid format which has been corrected.", EventLogger.EventSeverity.EventWarning);
                        }
                    }
                }
                catch (XmlException)
                {
                    // Failed to parse the content, so delete the file
                    try
                    {
                        File.Delete(configFile);
                        evt_logger.Write("The config file '" + configFile + "' contained an invalid format which has been corrected.", EventLogger.EventSeverity.EventWarning);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        evt_logger.Write("The config file '" + configFile + "' could not be parsed and could not be deleted due to invalid permissions. Please remove it manually.");
                    }
                    catch (Exception ee)
                    {
                        evt_logger.Write("The config file '" + configFile + "' could not be parsed or deleted. Please remove it manually. Error: " + ee.Message);
                    }
                }
            }

            // No config file was available, so create one now
            if (!File.Exists(configFile))
            {
                // Creation runs after any deletion above, so an unparseable app-service file is
                // replaced with defaults in the same call.
                try
                {
                    if (!Directory.Exists(Constants.STR_SETTING_FILES_DIR))
                    {
                        Directory.CreateDirectory(Constants.STR_SETTING_FILES_DIR);
                    }

                    // Create the default, empty file
                    using (StreamWriter sw = File.CreateText(configFile))
                    {
                        sw.WriteLine("<Settings>");
                        sw.WriteLine("  <Port>" + Constants.APP_SERVICE_PORT + "</Port>");
                        sw.WriteLine("  <Timeout>" + Constants.APP_SERVICE_TIMEOUT + "</Timeout>");
                        sw.WriteLine("</Settings>");
                        sw.Close();
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    evt_logger.Write("Unable to create configuration file '" + configFile + "' due to insufficient privileges.");
                }
                catch (Exception ee)
                {
                    evt_logger.Write("Unable to create configuration file '" + configFile + "' due to error: " + ee.Message);
                }
            }
        }

        /// <summary>
        /// Get storage config collection when http protocol is enabled
        /// </summary>
        public static void GetSANConfigChannelSettings(string appName, out int httpPort, out int tcpPort, out int timeout)
        {
            // Port1 supplies the HTTP port, Port2 the TCP port, and Timeout a value in seconds
            // where -1 means no timeout. Each starts at its default and is replaced only by a
            // value that passes its own check.
            httpPort = Constants.SAN_SERVER_HTTP_PORT;
            tcpPort = Constants.SAN_SERVER_TCP_PORT;
            timeout = Constants.SAN_SERVER_TIMEOUT;

            EventLogger evt_logger = new EventLogger();
            evt_logger.CreateLog(appName);

            // Construct the path to the known file
            string configFile = Constants.STR_SETTING_FILES_DIR + "\\" + Constants.STR_K2CONFIG_FILE;

            // Attempt to use the config file
            bool modified = false;

            // The load, root check, repair and delete steps match the other methods; only the
            // element names and the timeout rule differ.
            if (File.Exists(configFile))
            {
                try
                {
                    // Try to parse the content of the config file
                    XmlDocument sanDoc = new XmlDocument();
                    sanDoc.Load(configFile);

                    System.Xml.XmlNode selectNode = sanDoc.DocumentElement.SelectSingleNode("/Settings");
                    //Delete the file if it doesn't contain Settings element
                    if (selectNode == null)
                    {
                        try
                        {
                            File.Delete(configFile);
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and was deleted.", EventLogger.EventSeverity.EventWarning);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and could not be deleted due to invalid permissions. Please remove it manually.");
                        }
                        catch (Exception ee)
                        {
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and could not be deleted. Please remove it manually. Error: " + ee.Message);
                        }
                    }
                    else
                    {

                        // Get the port
                        XmlNode portNode = selectNode.SelectSingleNode("Port1");

                        // The HTTP port is stored under Port1, not Port. A file laid out like the
                        // other services' files would have Port1 and Port2 added with defaults and
                        // saved, and its Port element ignored.
                        if (portNode == null)
                        {
                            // Create the node, setting it to the default value
                            portNode = sanDoc.CreateElement("Port1");
                            portNode.InnerText = Constants.SAN_SERVER_HTTP_PORT.ToString();
                            portNode = selectNode.AppendChild(portNode);
                            modified = true;
                        }
                        else
                        {
                            // Parse the port number
                            int port = -1;
                            try
                            {
                                port = int.Parse(portNode.InnerText);
                            }
                            catch (Exception) { }

                            // Check if the port is valid
                            if (port >= 1 && port <= Constants.MAX_PORT_NUM)
                            {
                                // Assign the value
                                httpPort = port;
                            }
                            else
                            {
                                // Fix the XML
                                evt_logger.Write("The config file '" + configFile + "' contained an invalid port value which has been corrected.", EventLogger.EventSeverity.EventWarning);
                                portNode.InnerText = Constants.SAN_SERVER_HTTP_PORT.ToString();
                                modified = true;
                            }
                        }

                        //Get port 2 
                        XmlNode port2Node = selectNode.SelectSingleNode("Port2");

                        // Port2 follows the same 1 to 65535 rule on its own, so an invalid Port1
                        // does not stop a valid Port2 from being returned, and the reverse holds
                        // too.
                        if (port2Node == null)
                        {
                            // Create the node, setting it to the default value
                            port2Node = sanDoc.CreateElement("Port2");
                            port2Node.InnerText = Constants.SAN_SERVER_TCP_PORT.ToString();
                            port2Node = selectNode.AppendChild(port2Node);
                            modified = true;
                        }
                        else
                        {
                            // Parse the port number
                            int port = -1;
                            try
                            {
                                port = int.Parse(port2Node.InnerText);
                            }
                            catch (Exception) { }

                            // Check if the port is valid
                            if (port >= 1 && port <= Constants.MAX_PORT_NUM)
                            {
                                // Assign the value
                                tcpPort = port;
                            }
                            else
                            {
                                // Fix the XML
                                evt_logger.Write("The config file '" + configFile + "' contained an invalid port value which has been corrected.", EventLogger.EventSeverity.EventWarning);
                                port2Node.InnerText = Constants.SAN_SERVER_TCP_PORT.ToString();
                                modified = true;
                            }
                        }

                        //Get timeout
                        XmlNode timeoutNode = selectNode.SelectSingleNode("Timeout");

                        // Unlike the other services, timeout values below 1 are accepted here as
                        // no timeout instead of being reset to the default.
                        if (timeoutNode == null)
                        {
                            // Create the node, setting it to the default value
                            timeoutNode = sanDoc.CreateElement("Timeout");
                            timeoutNode.InnerText = Constants.SAN_SERVER_TIMEOUT.ToString();
                            timeoutNode = selectNode.AppendChild(timeoutNode);
                            modified = true;
                        }
                        else
                        {
                            try
                            {
                                // Check if the timeout is valid
                                int time = int.Parse(timeoutNode.InnerText);
                                // Any value below 1 returns -1, meaning no timeout, and the
                                // element is written back as "-1" unless it already holds it.
                                if (time < 1)
                                {
                                    // 0 is no timeout.
                                    timeout = -1;
                                    // For example, text of 0 gives time 0, so timeout becomes -1,
                                    // the element becomes -1 and modified is set; on the next call
                                    // the element reads -1 and nothing is saved.
                                    if (-1 != time)
                                    {
                                        timeoutNode.InnerText = "-1";
                                        modified = true;
                                    }
                                }
                                else
                                {
                                    // SAN_SERVER_MAX_TIMEOUT is 180, so text of 181 throws here
                                    // and lands in the catch below, which returns and stores the
                                    // default of 60; 180 itself is accepted.
                                    if (time > Constants.SAN_SERVER_MAX_TIMEOUT)
                                        //Cause formatting exception
                                        throw new FormatException();

                                    timeout = time;
                                }
                            }
                            catch (Exception)
                            {
                                // Unlike the transfer-queue and app-service methods, a bad timeout
                                // logs its own warning here. timeout is not assigned in this
                                // branch, so it keeps SAN_SERVER_TIMEOUT, because every assignment
                                // above happens only after the parse and checks succeed.
                                evt_logger.Write("The config file '" + configFile + "' contained an invalid timeout value which has been corrected.", EventLogger.EventSeverity.EventWarning);
                                timeoutNode.InnerText = Constants.SAN_SERVER_TIMEOUT.ToString();
                                modified = true;
                            }
                        }

                        // Write the content out to disk
                        if (modified)
                        {
                            // One save covers repairs to both ports and the timeout.
                            sanDoc.Save(configFile);
                            evt_logger.Write("The config file '" + configFile + "' contained an invalid format which has been corrected.", EventLogger.EventSeverity.EventWarning);
                        }
                    }
                }
                catch (XmlException)
                {
                    // Failed to parse the content, so delete the file
                    try
                    {
                        File.Delete(configFile);
                        evt_logger.Write("The config file '" + configFile + "' contained an invalid format which has been corrected.", EventLogger.EventSeverity.EventWarning);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        evt_logger.Write("The config file '" + configFile + "' could not be parsed and could not be deleted due to invalid permissions. Please remove it manually.");
                    }
                    catch (Exception ee)
                    {
                        evt_logger.Write("The config file '" + configFile + "' could not be parsed or deleted. Please remove it manually. Error: " + ee.Message);
                    }
                }
            }

            // No config file was available, so create one now
            if (!File.Exists(configFile))
            {
                try
                {
                    if (!Directory.Exists(Constants.STR_SETTING_FILES_DIR))
                    {
                        Directory.CreateDirectory(Constants.STR_SETTING_FILES_DIR);
                    }

                    // Create the default, empty file
                    using (StreamWriter sw = File.CreateText(configFile))
                    {
                        sw.WriteLine("<Settings>");
                        sw.WriteLine("  <Port1>" + Constants.SAN_SERVER_HTTP_PORT + "</Port1>");
                        sw.WriteLine("  <Port2>" + Constants.SAN_SERVER_TCP_PORT + "</Port2>");
                        sw.WriteLine("  <Timeout>" + Constants.SAN_SERVER_TIMEOUT + "</Timeout>");
                        // The empty KnownSystems element is written only when the file is created.
                        // The repair path above never adds it to an existing file, and leaves any
                        // existing KnownSystems contents as they are.
                        sw.WriteLine("  <KnownSystems/>");
                        sw.WriteLine("</Settings>");
                        sw.Close();
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    evt_logger.Write("Unable to create configuration file '" + configFile + "' due to insufficient privileges.");
                }
                catch (Exception ee)
                {
                    evt_logger.Write("Unable to create configuration file '" + configFile + "' due to error: " + ee.Message);
                }
            }
        }

        /// <summary>
        /// Resolves the catch-server-monitor port with the same single-Port logic as
        /// GetStorageUtilityChannelSettings, using its own file name and default.
        /// </summary>
        public static void GetCatchServerMonitorChannelSettings(string appName, out int portNum)
        {
            portNum = Constants.CATCH_SERVER_MONITOR_PORT;

            EventLogger evt_logger = new EventLogger();
            evt_logger.CreateLog(appName);

            // Construct the path to the known file
            string configFile = Constants.STR_SETTING_FILES_DIR + "\\" + Constants.STR_CATCH_SERVER_MON_FILE;

            // Attempt to use the config file
            bool modified = false;

            if (File.Exists(configFile))
            {
                try
                {
                    // Try to parse the content of the config file
                    XmlDocument catchDoc = new XmlDocument();
                    catchDoc.Load(configFile);

                    System.Xml.XmlNode selectNode = catchDoc.DocumentElement.SelectSingleNode("/Settings");
                    
                    //Delete the file if it doesn't contain Settings element
                    if (selectNode == null)
                    {
                        try
                        {
                            File.Delete(configFile);
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and was deleted.", EventLogger.EventSeverity.EventWarning);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and could not be deleted due to invalid permissions. Please remove it manually.");
                        }
                        catch (Exception ee)
                        {
                            evt_logger.Write("The config file '" + configFile + "' contained invalid content and could not be deleted. Please remove it manually. Error: " + ee.Message);
                        }
                    }
                    else
                    {

                        // Get the port
                        XmlNode portNode = selectNode.SelectSingleNode("Port");

                        if (portNode == null)
                        {
                            // Create the node, setting it to the default value
                            portNode = catchDoc.CreateElement("Port");
                            portNode.InnerText = Constants.CATCH_SERVER_MONITOR_PORT.ToString();
                            portNode = selectNode.AppendChild(portNode);
                            modified = true;
                        }
                        else
                        {
                            // Parse the port number
                            int port = -1;
                            try
                            {
                                // Text such as 0 or -1 parses but is below 1, so it is replaced
                                // with CATCH_SERVER_MONITOR_PORT just like unparseable text.
                                port = int.Parse(portNode.InnerText);
                            }
                            catch (Exception) { }

                            // Check if the port is valid
                            if (port >= 1 && port <= Constants.MAX_PORT_NUM)
                            {
                                // Assign the value
                                portNum = port;
                            }
                            else
                            {
                                // Fix the XML
                                evt_logger.Write("The config file '" + configFile + "' contained an invalid port value which has been corrected.", EventLogger.EventSeverity.EventWarning);
                                portNode.InnerText = Constants.CATCH_SERVER_MONITOR_PORT.ToString();
                                modified = true;
                            }
                        }

                        // Write the content out to disk
                        if (modified)
                        {
                            // Save runs only after a repair, so a valid file keeps its formatting,
                            // and any extra elements stay in place even when it is saved.
                            catchDoc.Save(configFile);
                            evt_logger.Write("The config file '" + configFile + "' contained an invalid format which has been corrected.", EventLogger.EventSeverity.EventWarning);
                        }
                    }
                }
                catch (XmlException)
                {
                    // Failed to parse the content, so delete the file
                    try
                    {
                        // A successful delete lets the creation block below rebuild the file with
                        // the default port during this same call.
                        File.Delete(configFile);
                        evt_logger.Write("The config file '" + configFile + "' contained an invalid format which has been corrected.", EventLogger.EventSeverity.EventWarning);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        evt_logger.Write("The config file '" + configFile + "' could not be parsed and could not be deleted due to invalid permissions. Please remove it manually.");
                    }
                    catch (Exception ee)
                    {
                        evt_logger.Write("The config file '" + configFile + "' could not be parsed or deleted. Please remove it manually. Error: " + ee.Message);
                    }
                }
            }

            // No config file was available, so create one now
            if (!File.Exists(configFile))
            {
                // Failures to create the folder or the file are only logged. The method still
                // returns the default port, and the next call tries to create the file again.
                try
                {
                    if (!Directory.Exists(Constants.STR_SETTING_FILES_DIR))
                    {
                        Directory.CreateDirectory(Constants.STR_SETTING_FILES_DIR);
                    }

                    // Create the default, empty file
                    using (StreamWriter sw = File.CreateText(configFile))
                    {
                        sw.WriteLine("<Settings>");
                        sw.WriteLine("  <Port>" + Constants.CATCH_SERVER_MONITOR_PORT + "</Port>");
                        sw.WriteLine("</Settings>");
                        sw.Close();
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    evt_logger.Write("Unable to create configuration file '" + configFile + "' due to insufficient privileges.");
                }
                catch (Exception ee)
                {
                    evt_logger.Write("Unable to create configuration file '" + configFile + "' due to error: " + ee.Message);
                }
            }
        }
    }
}
