using System;
using System.Xml;
using System.IO;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
    /// <summary>
    /// Summary description for CfgRulesReader.
    /// </summary>
    public class DclXmlTextReader : XmlTextReader
    {
        private bool _skiped = false;

        public DclXmlTextReader(string url)
            : base(url)
        {
        }

        /// <summary>
        /// After one Skip the reader already sits on the next node, so a second Skip before a Read
        /// would jump over a sibling.
        /// </summary>
        public override void Skip()
        {
            // If it's skiped before there is no reason to skip again.
            if (!_skiped)
            {
                // I have to remove an underlying element after skip (bug in .net 1.1).
                base.Skip();
                _skiped = true;
            }
        }

        /// <summary>
        /// A Read right after Skip returns true without moving, because Skip has already advanced
        /// to the node this Read would have reached.
        /// </summary>
        public override bool Read()
        {
            bool returvalue = false;

            try
            {
                if (_skiped)
                {
                    _skiped = false;
                    return true;
                }
                returvalue = base.Read();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Read", e);
            }
            return returvalue;
        }
    }

    class CfgRulesXmlTextReader : DclXmlTextReader
    {
        CfgRulesXmlTextReader(String url) :
            base(url)
        {
        } // Of constructor1

        /// <summary>
        /// To get a reader represeting the reader.
        /// </summary>
        /// <param name="fsServer"></param>
        /// <param name="cfgServer"></param>
        /// <param name="xmlFilePath"></param>
        /// <param name="typeCheck"></param>
        /// <returns></returns>
        public static XmlTextReader GetReader(FileSystem fsServer, Cfg cfgServer, string xmlFilePath, CfgDomainType typeCheck)
        {
            XmlTextReader returReader = null;
            try
            {
                string rulesFileName;
                try
                {
                    // Off WinCE, and when the controller is not VC, the path is opened directly;
                    // otherwise a local copy under /temp is used.
                    if (Environment.OSVersion.Platform != PlatformID.WinCE && DclBase.ControllerType != ControllerType.VC)
                    {
                        // Get rules filename and copy file to local dir if file not locally.
                        rulesFileName = xmlFilePath;
                    }
                    else
                    {
                        #region Cached reader.
                        string fileNameTemp = xmlFilePath;
                        int len = xmlFilePath.LastIndexOf("/");
                        if (len != -1)
                        {
                            // Substring keeps the leading '/', so "a/b.xml" yields "/b.xml" and
                            // the cache path becomes "/temp//b.xml".
                            fileNameTemp = xmlFilePath.Substring(len);
                        }

                        rulesFileName = string.Format("/temp/{0}", fileNameTemp);
                        #endregion
                        #region Copying from IRC5.
                        // A file already cached is reused and never refreshed from the controller.
                        if (!File.Exists(rulesFileName))
                        {
                            // Copy rules file to local dir
                            try
                            {
                                // Copy the file from controller.
                                fsServer.GetFileUsingPath(xmlFilePath, rulesFileName);
                            }
                            catch (GeneralException)
                            {
                                // File was not there.
                                return null;
                            }
                        }
                        #endregion
                    }
                    returReader = new DclXmlTextReader(rulesFileName);
                    returReader.WhitespaceHandling = WhitespaceHandling.None;
                }
                catch (Exception e)
                {
                    // Open failures are only logged, and the reader stays null, so the method
                    // returns null unless the outer catch rethrows.
                    DclConsole.WriteLine("[Dcl.Cfg] Unable to open the rules file {0}. Exception '{1}'", xmlFilePath, e.Message);
                    NetTrace.Write("[Dcl.Cfg] Unable to open the rules file {0}.\nException '{1}'\n", xmlFilePath, e.Message);
                    // Just do nothing and return back later.
                }

                // Check if the type we are requested in in this rules file.
                if (returReader != null)
                {
                    // Move to content, means to the first element in the XML file.
                    returReader.MoveToContent();
                    if ((returReader.Name != "Domain") || ((typeCheck != CfgDomainType.Unknown) && (returReader.GetAttribute("cfgName") != typeCheck.ToString())))
                    {
                        string text = string.Format("[Dcl.Cfg] Error: The file '{0}' does not contain the expected configuration. It does not contain the {1} rules",
                                       returReader.BaseURI,
                                       typeCheck.ToString());
                        // The reader is closed before the exception is raised, since it is not
                        // returned to the caller.
                        returReader.Close();
                        ExceptionHelp.GenerateException("CfgRulesXMLTextReader.cs", "GetReader", text);
                    }
                }
            }
            catch (Exception e)
            {
                if (returReader != null)
                {
                    returReader.Close();
                }
                ExceptionHelp.GenerateException("CfgRulesXmlReader.cs", "GetReader", e);
            }
            return returReader;
        }
    }
}
