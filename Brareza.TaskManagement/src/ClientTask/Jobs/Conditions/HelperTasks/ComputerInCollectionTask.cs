/*
 * Defines a client task condition that checks whether target computers belong to a chosen resource
 * collection, along with its web edit control and its task type. The task stores the collection
 * guid and writes it as a checkCollectionGuid element into both version XML and client agent
 * handler XML; it reads the guid back when loading version XML. Before execution it resolves the
 * target computers, looks up each one's membership in the collection, and adds the result to the
 * input parameters as base64 text. The edit control moves the guid between the task and a
 * collection picker, and the task type creates new task objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Runtime.Serialization;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Collection;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.ServerTasks;

namespace Brareza.TaskManagement.ClientTask.Jobs.Conditions.HelperTasks
{
	/// <summary>
	/// Implements a task that can be targeted at the Brareza Client Task Server.
	/// </summary>
	[Guid( "b5049b1c-31ed-48f8-bc74-0dfa47a23224" )]
	public class ComputerInCollectionTask : RemoteExecClientTask
	{
		#region Members
		/// <summary>
		/// Stays NSItemGuid.EmptyItem until the edit control or version XML loading sets it.
		/// </summary>
		protected NSItemGuid m_collectionGuid = NSItemGuid.EmptyItem;
		#endregion
		#region Accessors
		public NSItemGuid CollectionGuid
		{
			get
			{
				return m_collectionGuid;
			}
			set
			{
				m_collectionGuid = value;
			}
		}

		#endregion
		#region Construction
		public ComputerInCollectionTask():base(){}
		#endregion
		#region Implementation

		/// <summary>
		/// Shared by both XML writers so that each carries the same checkCollectionGuid element
		/// that OnFromVersionXml looks for.
		/// </summary>
		protected void WriteStaticSettings(XmlTextWriter wr)
		{
			wr.WriteElementString("checkCollectionGuid", m_collectionGuid.ToString());
		}
		protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
		{
			return "/Brareza/TaskManagement/images/16x16/collection.gif";
		}
		protected override void OnToVersionXml( XmlTextWriter xmlBuilder )
		{
			base.OnToVersionXml( xmlBuilder );
			WriteStaticSettings( xmlBuilder );
		}
		protected override void OnFromVersionXml( XmlNode itemNode )
		{
			base.OnFromVersionXml( itemNode );
			// If the element is missing, the current guid is left unchanged, so XML without the
			// setting loads with the default.
			XmlNode guidNode = itemNode.SelectSingleNode( "checkCollectionGuid" );
			if( guidNode != null )
			{
				m_collectionGuid = new NSItemGuid(guidNode.InnerText);
			}
		}
		/// <summary>
		/// Builds a new one-entry collection on every read, mapping the .NET CLR Client Task Server
		/// agent to the assembly-qualified handler type name.
		/// </summary>
		public override ClientAgentHandlerCollection ClientTaskHandlerList
		{
			get
			{

				ClientAgentHandlerCollection handlerList = new ClientAgentHandlerCollection();

				handlerList.Add( ".NETCLR Client Task Server", "Brareza.ClientTask.Server.Jobs.ComputerInCollectionTaskHandler, Brareza.ClientTask.Server, Version=8.0.0.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223" );
				return handlerList;

			}
		}

		protected override void OnGetClientAgentHandlerXml( XmlTextWriter wr )
		{
			// this method is called by the console - tells cto what task type this is
			base.OnGetClientAgentHandlerXml(wr);
			WriteStaticSettings(wr);
		}

		public override TaskEditControlClassGuid TaskEditControl
		{
			get
			{
				return new TaskEditControlClassGuid(typeof(ComputerInCollectionTaskEditControl).GUID);
			}
		}

		public override TaskTypeItemGuid TaskTypeItem
		{
			get{return new TaskTypeItemGuid("fc501181-8a3b-41d0-8ef9-1be1dc1c38a6");}
		}

        /// <summary>
        /// The membership map is computed here, before execution, and added to the input parameters
        /// under ComputerAndMember as computer guid to true or false.
        /// </summary>
        protected override void OnProcessPreExecuteInputParameters( ParameterValueCollection inputParameters, IList<string> userRoles )
        {
            base.OnProcessPreExecuteInputParameters( inputParameters, userRoles );

            // Passes false for clientEnabledOnly; because the result is a set, each computer
            // appears only once in the map.
            Set<Guid> computers =
                inputParameters.ResolveResourcesParameterAsSet( /* clientEnabledOnly */ false );

            var computersAndCollMembership = new Dictionary<Guid, Boolean>( computers.Count );

            // If the collection is not found, coll and membersCollection are null and every
            // computer maps to false. For example, targets A and B with a collection holding only
            // A give {A: true, B: false}.
            var coll = Item.GetItem<NSResourceCollectionBase>( m_collectionGuid.Guid );
            var membersCollection = coll != null ? coll.GetMembers() : null;

            foreach( var computer in computers )
            {
                computersAndCollMembership[ computer] =
                    membersCollection != null && membersCollection.Contains( computer );
            }

            // Overwrites any existing ComputerAndMember value with the dictionary,
            // binary-serialized and encoded as base64 text.
            inputParameters["ComputerAndMember"] = BinaryFormatterHelper.SerializeBase64( computersAndCollMembership );

        }

		#endregion

	}

    /// <summary>
    /// Edit control for the task. ResetControl loads the task's guid into the picker, and
    /// SaveTaskValues writes the picker's selection back. Both of them assign m_task, which
    /// SetInitialValues and SaveTask then read.
    /// </summary>
    [Guid( "2ad3034f-8911-41af-a25f-51cf4693f8f0" )]
    public class ComputerInCollectionTaskEditControl : System.Web.UI.WebControls.WebControl, Brareza.TaskManagement.UI.ITaskEditControl
    {
        protected ComputerInCollectionTask m_task;

        protected System.Web.UI.WebControls.Label m_labelCollection = new System.Web.UI.WebControls.Label();
        protected Brareza.TaskManagement.UI.Controls.BasePreviewItemPicker m_pickerCollection = new Brareza.TaskManagement.UI.Controls.BasePreviewItemPicker();

        public ComputerInCollectionTaskEditControl() { }

        #region local functions
        private static readonly Brareza.NS.Utilities.BrarezaResourceManager _rm =
            Brareza.NS.Utilities.BrarezaResourceManager.GetResourceManager(typeof(ComputerInCollectionTaskEditControl));

        private void SetInitialValues()
        {
            // Creates the label and the picker if CreateChildControls has not run yet, so that
            // setting them below has an effect.
            this.EnsureChildControls();

            m_labelCollection.Text = _rm.GetString("collectionToCheck");

            // If the guid is null, the picker keeps its current selection.
            if (m_task.CollectionGuid != null) m_pickerCollection.SelectedItemGuid = m_task.CollectionGuid.Guid;
        }


        private void SaveTask()
        {
            this.EnsureChildControls();

            // Replaces the task's guid with the picker's selection, whether or not the user
            // changed it.
            m_task.CollectionGuid = new NSItemGuid(m_pickerCollection.SelectedItemGuid);
        }

        #endregion


        #region events
        private void SampleTaskEditControl_Load(object sender, System.EventArgs e)
        {
            this.EnsureChildControls();
        }

        /// <summary>
        /// Only top-level controls of the page are checked for a PageDirtyControl.
        /// </summary>
        private void m_pickerCollection_OnSelectedItemChanged(object sender, System.EventArgs e)
        {
            //mark the page as changed or else the save dialog wont work.
            foreach (System.Web.UI.Control c in this.Page.Controls)
            {
                if (c is Brareza.WebControls.PageDirtyControl)
                    ((Brareza.WebControls.PageDirtyControl)c).Dirty = true;
            }
        }

        #endregion

        #region ITaskEditControl Members

        /// <summary>
        /// Does nothing; m_task is assigned only in SaveTaskValues and ResetControl.
        /// </summary>
        public void SetTaskInstance(IBaseTask task)
        {
            // do nothing
        }

        public void SaveTaskValues(IBaseTask task)
        {
            // The cast throws InvalidCastException if a different task type is passed.
            m_task = (ComputerInCollectionTask)task;

            SaveTask();
        }

        public void ResetControl(IBaseTask task)
        {
            m_task = (ComputerInCollectionTask)task;

            SetInitialValues();
        }

        public string ControlDescription
        {
            get
            {
                return Resources.GetString("options");
            }
        }

        #endregion

        #region web control life cycle

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Subscribing in OnInit makes the Load handler run for every load of the control.
            this.Load += new EventHandler(this.SampleTaskEditControl_Load);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            System.Web.UI.WebControls.Table layoutTable;
            layoutTable = Brareza.DotNetLib.UI.Web.TableHelper.Create("layout", 2 , 1, this.Controls);

            m_labelCollection.ID = "m_labelCollection";
            // The label and the picker share the first row of the layout table, in its first and
            // second cells.
            layoutTable.Rows[0].Cells[0].Controls.Add(m_labelCollection);

            m_pickerCollection.ID = "m_pickerCollection";
            layoutTable.Rows[0].Cells[1].Controls.Add(m_pickerCollection);

            this.m_pickerCollection.RootFolders.Clear();
            // Restricts the picker to this single root folder, and BaseClassFilter restricts it to
            // NSResourceCollectionBase items, the same type the task later loads by guid.
            this.m_pickerCollection.RootFolders.Add(new Brareza.TaskManagement.UI.XmlCallback.TreeAndItemPair(new NSTreeGuid("1ce604a6-c897-493f-a090-0039563990be"),  new NSItemGuid("A725FB57-09E1-4E9F-BB13-B4600094CF61")));
            m_pickerCollection.BaseClassFilter = typeof(NSResourceCollectionBase).GUID;
            m_pickerCollection.TitleStringGuid = new Guid("a3226d94-891d-41b2-b881-c8e08024227a");//Specifying the correct guid makes this pick task dialog localizable.
            // Every selection change then marks the page dirty.
            this.m_pickerCollection.OnSelectedItemChanged += new EventHandler( this.m_pickerCollection_OnSelectedItemChanged );

        }

        #endregion


    }

	/// <summary>
	/// Task type for the computer collection membership condition task.
	/// </summary>
	[Guid( "bc82b9d8-74a1-42d2-be8d-59a39c2dfc44" )]
	public class ComputerInCollectionTaskType : BaseClientTaskType, Brareza.NS.ItemManagement.IItemPresentation
	{

		public ComputerInCollectionTaskType():base(){}
		/// <summary>
		/// Each new task starts with an empty collection guid.
		/// </summary>
		public override BaseTask OnCreateNew()
		{
			return new ComputerInCollectionTask();
		}

		protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
		{
			return "/Brareza/TaskManagement/images/16x16/collection.gif";
		}

		/// <summary>
		/// The large icon reuses the same 16x16 image as the tree node.
		/// </summary>
		public override string LargeIconUrl
		{
			get
			{
				return "/Brareza/TaskManagement/images/16x16/collection.gif";
			}
		}

	}
}
