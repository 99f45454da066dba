using System;
using System.Data;
using System.IO;
using System.Xml.XPath;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Reads the server list from the Sylink configuration file and writes one EPClientManager row
    /// per server not already in the database.
    /// </summary>
    public class GetManagerList : DataFormatter
    {
        /// 
        /// main method to run the GetManagerList script cmd
        /// 
        /// status
        public override SdCmdTbl.Status Run()
        {
            _GetManagerList(this);
            return SdCmdTbl.Status.Success;
        }

        /// 
        /// the default cstor for the object
        /// 
        public GetManagerList()
        {
        }

        /// 
        /// the cstor for the object
        /// 
        /// script command
        public GetManagerList(ScriptCmd scBase)
        {
            // Runs the whole collection from the constructor, so constructing with a command
            // already writes to that command's database.
            _GetManagerList(scBase);
        }

        /// 
        /// creation of a post-processing method to permit the use of
        /// an overloaded constructor.
        /// 
        /// script command
        public void _GetManagerList(ScriptCmd scBase)
        {
            #region main method : main method
            // by reference can not be passed to a ctor.
            // this is the reason for this concoction.

            try
            {
                ScriptItem scriptitem;
                // If the Sylink item is missing, the cast below yields null and the resulting
                // exception is swallowed by the outer catch, so nothing is written.
                scBase.ScriptItemList.TryGetValue("Sylink", out scriptitem);

                string file = TextFileCollector.GetFile(scBase.Db, (scriptitem as ScTextFile).FileUID, FormatType.Xml,
                    Tables.TextFileTransform.Transform.XmlFull);
                StringReader reader = new StringReader(file);
                XPathDocument doc = new XPathDocument(reader);
                XPathNavigator nav = doc.CreateNavigator();
                XPathNodeIterator it = nav.Select("/ServerSettings/CommConf/ServerList/ServerPriorityBlock/Server");

                while (it.MoveNext())
                {
                    // Obtaining the values from the .dat file for the servers
                    string address = it.Current.GetAttribute("Address", string.Empty);
                    string httpPortStr;
                    int httpPort;
                    try
                    {
                        httpPortStr = it.Current.GetAttribute("HttpPort", string.Empty);
                        // An absent port attribute is read as an empty string and gives 0; text
                        // that does not parse as an int also ends as 0 through TryParse.
                        if (httpPortStr == string.Empty)
                        {
                            httpPort = 0;
                        }
                        else
                        {
                            int.TryParse(httpPortStr, out httpPort);
                        }
                    }
                    catch (Exception)
                    {
                        httpPort = 0;
                    }
                    string httpsPortStr;
                    int httpsPort;
                    try
                    {
                        httpsPortStr = it.Current.GetAttribute("HttpsPort", string.Empty);
                        if (httpsPortStr == string.Empty)
                        {
                            httpsPort = 0;
                        }
                        else
                        {
                            int.TryParse(httpsPortStr, out httpsPort);
                        }
                    }
                    catch (Exception)
                    {
                        httpsPort = 0;
                    }
                    // determines the boolean for HTTPS verification
                    string httpsVerifyStr = it.Current.GetAttribute("HttpsVerifyCA", string.Empty);
                    int httpsVerify = 0;
                    // Non-numeric or absent flags parse to 0, recorded as not verifying.
                    int.TryParse(httpsVerifyStr, out httpsVerify);
                    // determines the boolean for signature verification
                    string verifySigStr = it.Current.GetAttribute("VerifySignatures", string.Empty);
                    int verifySig = 0;
                    int.TryParse(verifySigStr, out verifySig);

                    // When neither port is given, HTTP port 80 is assumed; e.g. both attributes
                    // absent gives httpPort 80, httpsPort 0.
                    if (httpPort == 0 && httpsPort == 0)
                    {
                        httpPort = 80;
                    }

                    EPClientManager manager = new EPClientManager("GML_ServerList_LT",
                        "GML_PriorityBlock_LT", address, httpPort, httpsPort,
                        httpsVerify, verifySig);

                    // Duplicates are filtered by comparison against all rows already stored in
                    // the same database the write uses.
                    if (!EPClientManager.LookupAll(scBase.Db).Contains(manager))
                    {
                        manager.Write(scBase.Db);
                    }
                }
            }
            catch (Exception)
            {
            }
            #endregion
        }
    }
}
