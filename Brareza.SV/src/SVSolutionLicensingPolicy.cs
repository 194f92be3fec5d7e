/*
 * Supplies this solution's licensing settings as an XML document built fresh on every read of
 * XmlSettingsDocument. The document carries a license Guid, trial limits, a check interval and two
 * SQL queries. Both queries count distinct Win32 workstations with a "New Job" status on the
 * latest advertisements of this product whose program command line starts with svscmd.exe,
 * excluding originators of type NSInternal. The second query narrows the count to the workstation
 * of the resource given in @ResourceGuid.
 */
using System;
using System.Xml;
using System.Data.OleDb;

using Brareza.NS.Licensing;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;

using Brareza.NS.Logging;


namespace Brareza.SV
{
	public class SVSolutionLicensingPolicy: LicensingPolicy
	{
		public SVSolutionLicensingPolicy(Guid productGuid)
            : base(productGuid)
		{
		}

        public override XmlDocument XmlSettingsDocument
        {
            get
            {

                string strXML = "";
                strXML += @"<xmlData>";
                strXML += @"<licenseGuid>{75F0EC90-9C9F-418b-AC8A-04D43A3A2333}</licenseGuid>";
                strXML += @"<allowedTrialDays>120</allowedTrialDays>";
                strXML += @"<allowedTrialLicenses>10</allowedTrialLicenses>";
                strXML += @"<checkIntervalMinutes>120</checkIntervalMinutes>";
                // The product Guid in both queries is the same value as Guids.Product; LOWER on
                // both sides makes the program id and command line matches case-insensitive.
                strXML += @"<inUseLicenseCountQuery>SELECT COUNT(DISTINCT Stat.WrkstaId)FROM BrireRenEvt_BrireRen_SWD_Status as Stat,SWDAdvertisement as Advert, SWDOriginator as Orig, SWDProgram as Prog, vItem vI, Wrksta Wr WHERE Stat.AdvertisementId = Advert.AdvertisementId AND Stat.AdvertisementId  = vI.Guid AND vI.ProductGuid = 'C39DFC74-E2B3-4A6A-9C36-65FA044EE430' AND LOWER(Prog.ProgramId) = LOWER(Advert.ProgramId)AND LOWER(Prog.CommandLine) Like 'svscmd.exe%' AND Orig.OriginatorId = Advert.[_OriginatorId]AND Advert.[_Latest] =1 AND Orig.Type != 'NSInternal' And Stat.EventType='New Job' AND Stat.WrkstaId = Wr.WrkstaId AND Wr.SystemType = 'Win32'</inUseLicenseCountQuery>";
                strXML += @"<resourceHasLicenseQuery>SELECT COUNT(DISTINCT Stat.WrkstaId) FROM BrireRenEvt_BrireRen_SWD_Status as Stat, SWDAdvertisement as Advert,SWDOriginator as Orig, SWDProgram as Prog, vItem vI, Wrksta Wr WHERE Stat.AdvertisementId = Advert.AdvertisementId AND Advert.AdvertisementId = vI.Guid AND vI.ProductGuid = 'C39DFC74-E2B3-4A6A-9C36-65FA044EE430' AND LOWER(Prog.ProgramId) = LOWER(Advert.ProgramId) AND LOWER(Prog.CommandLine) Like 'svscmd.exe%' AND Orig.OriginatorId = Advert.[_OriginatorId] AND Advert.[_Latest] =1 AND Stat.[WrkstaId] = (Select ResourceId from vResource Where [Guid]=@ResourceGuid) AND Orig.Type != 'NSInternal' And Stat.EventType='New Job' AND Stat.WrkstaId = Wr.WrkstaId AND Wr.SystemType = 'Win32'</resourceHasLicenseQuery>";
                strXML += @"</xmlData>";

                // A new document is built per call, so callers cannot change one another's copy.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strXML);

                return doc;
            }
        }
	}
}
