/*
 * Runs a software library migration as a long server task, either for the whole library from an
 * old library path or repeated for a chosen set of packages. Its three settings are written to
 * version XML and read back from it, and OnExecute chooses the branch by whether the package guid
 * list is empty. The guid list element is written only when it is non-empty, so XML without it
 * reads back as an empty list and runs the whole-library migration.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.DotNetLib.Collections;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Configuration;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.ServerTasks;
using System.Runtime.InteropServices;

namespace Brareza.SoftwareManagement.Tasks
{
    [Guid("8fcdd478-b700-4c14-819a-827683e7851e")]
    public class MigrateSoftwareLibrary : LongBaseServerTask
    {
        public string OldLibraryPath { get; set; }
        /// <summary>
        /// Passed unchanged to whichever migration call OnExecute makes; starts at 0.
        /// </summary>
        public int OptionsFlags { get; set; }
        /// <summary>
        /// Comma-separated guid texts, for example "guidA,guidB"; an empty value selects the
        /// whole-library migration.
        /// </summary>
        public string packageGuidList { get; set; }

        #region Constructor
        public MigrateSoftwareLibrary()
        {
            this.OldLibraryPath = string.Empty;
            this.OptionsFlags = 0;
            packageGuidList = string.Empty;
        }
        #endregion

        protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
        {
            base.OnToVersionXml(xmlBuilder);

            xmlBuilder.WriteElementString("oldLibraryPath", this.OldLibraryPath);
            // Written as decimal text, for example 5 becomes "5", which OnFromVersionXml parses
            // back with Int32.TryParse.
            xmlBuilder.WriteElementString("optionsFlags", this.OptionsFlags.ToString());
            if (!string.IsNullOrEmpty(this.packageGuidList))
            {
                //backward compatibility. If there is no package list - migration will be for whole repository.
                xmlBuilder.WriteElementString("packageGuidList", this.packageGuidList);
            }
        }

        protected override void OnFromVersionXml(XmlNode itemNode)
        {
            this.OldLibraryPath = XmlUtils.GetXmlNodeText(itemNode, "oldLibraryPath");

            int optionsFlags = 0;
            // If the element text is missing or not a valid integer, TryParse fails and
            // OptionsFlags keeps its current value, 0 on a new instance.
            if (Int32.TryParse(XmlUtils.GetXmlNodeText(itemNode, "optionsFlags"), out optionsFlags))
            {
                this.OptionsFlags = optionsFlags;
            }
            // string.Empty is passed as the fallback for XML written without this element.
            this.packageGuidList = XmlUtils.GetXmlNodeText(itemNode, "packageGuidList", string.Empty);
            base.OnFromVersionXml(itemNode);
        }

        protected override ExecutionResult OnExecute(IServerTaskExecutionInstance instance)
        {
            DateTime startTime = DateTime.Now;

            ParameterValueCollection result = new ParameterValueCollection();

            if (!string.IsNullOrEmpty(this.packageGuidList))
            {
                // Each piece is parsed on its own; a piece that fails is logged and skipped so the
                // rest still migrate, for example "bad,guidA" yields a list holding only guidA.
                string[] guidsAsText = this.packageGuidList.Split(',');
                // Capacity is set to the piece count, the most guids the list can receive.
                List<Guid> guidList = new List<Guid>(guidsAsText.Length);
                foreach (string guidAsText in guidsAsText)
                {
                    try
                    {
                        guidList.Add(new Guid(guidAsText));
                    }
                    catch (Exception ex)
                    {
                        //log it
                        EventLog.ReportException("Error while parsing guid for migration", ex);
                    }
                }
                //add each guid to migration list
                PackageRepositoryManager.RepeatMigrationForPackages(this.OptionsFlags, guidList);
            }
            else
            {
                // Whole-library migration, using the old path read from the task settings.
                PackageRepositoryManager.MigrateSoftwareLibrary(this.OldLibraryPath, this.OptionsFlags);
            }

            // Reports completion with the empty parameter collection after the chosen migration
            // call returns.
            return ExecutionResult.Completed( 1, true, result );
        }

        #region Show methods
        protected override string OnGetTreeNodeImage(TreeNodeImage image)
        {
            return "/Brareza/TaskManagement/Images/cooltask.gif";
        }
        #endregion

        #region Task typing information
        public override TaskEditControlClassGuid TaskEditControl
        {
            get
            {
                // Links the task to its edit control through the Guid attribute on that control's
                // class.
                return new TaskEditControlClassGuid(typeof(MigrateSoftwareLibraryEditControl).GUID);
            }
        }

        public override TaskTypeItemGuid TaskTypeItem
        {
            get
            {
                // Fixed task type identifier.
                return new TaskTypeItemGuid("6ad70576-4eae-4238-a730-8bf96a416247");
            }
        }
        #endregion
    }
}
