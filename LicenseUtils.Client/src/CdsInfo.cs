/*
 * Keeps a CDS LibManager and the facades fetched from it in static fields for other code to read.
 * The caller sets LibManager, then calls Init. Init clears the four facades and refetches each in
 * its own try block, so one failing fetch is logged and leaves only that field null. It ends by
 * storing the product name and version in SwyxWareVersion.
 */
using System;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Proxies.Admin;
using SWConfigDataClientLib.Proxies.IppbxServer;
using SWConfigDataClientLib.Proxies.PhoneClient;
using SWConfigDataClientLib.Proxies.GlobalConfig;
using SWConfigDataClientLib.Proxies.Files;

namespace LicenseUtils.Client
{
    public static class CdsInfo
    {
        /// <summary>
        /// Must be set before Init. If it is null, every fetch throws and is logged, so all facades
        /// end null.
        /// </summary>
        public static LibManager LibManager;
        public static AdminFacade AdminFacade;
        public static IppbxServerFacade ServerFacade;
        public static PhoneClientFacade PhoneClientFacade;
        public static FilesFacade FilesFacade;
        public static GlobalConfigEntry GlobalConfigEntry;
        public static GlobalConfigItems GlobalConfigItems;


        public static void Init()
        {
            Tracing.FastViewer.LogMessage("FastViewer AddIn::CdsInfo:Init:Initializing CDS cache");
            // Facades of an earlier LibManager are dropped, so a failed fetch leaves its field null.
            AdminFacade = null;
            ServerFacade = null;
            PhoneClientFacade = null;
            FilesFacade = null;
            try
            {
                AdminFacade = LibManager.GetAdminFacade();
            }
            catch (Exception ex)
            {
                Tracing.FastViewer.LogException("FastViewer AddIn::CdsInfo:Init", ex);
            }
            try
            {
                // The phone book result is discarded, and a failure here is only logged.
                LibManager.GetUserPhoneBookEnum();
            }
            catch (Exception ex)
            {
                Tracing.FastViewer.LogException("FastViewer AddIn::CdsInfo:Init", ex);
            }
            try
            {
                PhoneClientFacade = LibManager.GetPhoneClientFacade();
            }
            catch (Exception ex)
            {
                Tracing.FastViewer.LogException("FastViewer AddIn::CdsInfo:Init", ex);
            }
            try
            {
                ServerFacade = LibManager.GetIppbxServerFacade();
            }
            catch (Exception ex)
            {
                Tracing.FastViewer.LogException("FastViewer AddIn::CdsInfo:Init", ex);
            }
            try
            {
                FilesFacade = LibManager.GetFilesFacade();
            }
            catch (Exception ex)
            {
                Tracing.FastViewer.LogException("FastViewer AddIn::CdsInfo:Init", ex);
            }
            // If AdminFacade stayed null, this throws and both product fields keep their earlier
            // values. GetProductInfo is called once per field.
            try
            {
                int productType;
                SwyxWareVersion.SwyxProductName = AdminFacade.GetProductInfo(out productType).m_sProdName;
                Tracing.FastViewer.LogString(Gurock.SmartInspect.Level.Message, "FastViewer AddIn::CdsInfo:Init:Product name", SwyxWareVersion.SwyxProductName);

                SwyxWareVersion.SwyxProductVersion = AdminFacade.GetProductInfo(out productType).m_sProdVersion;
                Tracing.FastViewer.LogString(Gurock.SmartInspect.Level.Message, "FastViewer AddIn::CdsInfo:Init:Product version", SwyxWareVersion.SwyxProductVersion);

            }
            catch (Exception ex)
            {
                Tracing.FastViewer.LogException("FastViewer AddIn::CdsInfo:Init", ex);
            }
        }
    }
}
