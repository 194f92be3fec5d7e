/*
 * Wraps a hidden ComponentArt CallBack so client script can call methods on a server-side data
 * provider by name. CreateChildControls creates the inner callback and hooks callback_Callback to
 * it. When the begin tag renders, the callback is registered as the client object "callback". For
 * each request, callback_Callback finds the DataProvider method whose parameters are all strings,
 * and invokes it only if it carries an enabled CallbackControlPermissible attribute. It then
 * writes the result back in one of two encoded forms. Handlers added through the CallBack event
 * attach to the same inner callback, and CallbackStart fires once the output has been written.
 */
using System.Web.UI;
using System.Runtime.InteropServices;
using System;
using System.Collections;
using System.Drawing;
using System.Web.UI.WebControls;
using System.Reflection;
using System.Security;
using System.Collections.Generic;

using Brareza.Profiling.CodeProfiling;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// Summary description for CallbackControl.
	/// </summary>
	[ToolboxBitmap( typeof( CallbackControl ), "CallbackControl.CallbackControl.bmp" )]
	[Guid( "A490FA0B-C051-4fc3-92AE-72CC2B91FE4A" )]
	[RenderCssAndJSFiles( false, true )]
	public class CallbackControl : BrarezaCompositeControl
	{
		public IProvider DataProvider;
		private ComponentArt.Web.UI.CallBack callback = new ComponentArt.Web.UI.CallBack();

		/// <summary>
		/// Constructor
		/// </summary>
		public CallbackControl()
		{
			EnableScriptManager = true;
		}

		public event ComponentArt.Web.UI.CallBack.CallbackEventHandler CallBack
        {
			add
			{
				// Ensuring child controls exist first means CreateChildControls has already
				// subscribed callback_Callback, so the control's own handler is attached before
				// any added here.
				EnsureChildControls();
				callback.Callback += value;
			}
			remove
			{
				EnsureChildControls();
				callback.Callback -= value;
			}
		}

		public event CallbackStartEventHandler CallbackStart;

		public bool IsCallback
        {
			get
            {
				return callback.IsCallback;
			}
		}
		
		protected override void CreateChildControls()
        {
			callback.ID = "cb1";
			callback.Callback += new ComponentArt.Web.UI.CallBack.CallbackEventHandler( callback_Callback );
			callback.Style.Add( HtmlTextWriterStyle.Display, "none" );

			Controls.Add( callback );
			base.CreateChildControls();
		}

		public override void RenderBeginTag( HtmlTextWriter writer )
        {
			ScriptManager.ClientObjects.AddControl( "callback", callback, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject );
			// When a callback completes on the client, it calls callbackComplete on the script
			// object named after this control's ClientID.
			callback.ClientEvents.CallbackComplete = new ClientEvent( "function(){" + ClientID + ".callbackComplete();}" );

			// The ID carries the _dom suffix only while the base tag renders, so the outer element
			// gets ClientID plus _dom. The plain ID is then restored for everything else.
			ID += "_dom";
			base.RenderBeginTag( writer );
			ID = ID.Replace( "_dom", "" );
		}


		private void callback_Callback( object sender, ComponentArt.Web.UI.CallBackEventArgs e )
		{
			// Parameters[0] is the provider method name and Parameters[1] holds its arguments
			// joined by ::#::. For example, ab::#::20 splits into two string arguments, ab and 20.
			string methodName = e.Parameters[ 0 ];
			string methodParameters = e.Parameters[ 1 ];

			string[] inputParams = methodParameters.Split( new string[] { "::#::" }, StringSplitOptions.None );

			// We assume they're all strings
			Type[] types = new Type[ inputParams.Length ];

			// GetMethod needs an exact signature, so only a method with exactly as many parameters
			// as split parts, all of type string, will match.
			for ( int x = 0; x < inputParams.Length; x++ )
			{
				types[ x ] = typeof( string );
			}

			MethodInfo methodInfo;
			using ( CodeProfiler codeProfiler = CodeProfiler.StartProfiling( GetType().FullName, "DynamicMethod" ) )
            {
				methodInfo = DataProvider.GetType().GetMethod( methodName, types );
			}

			ParameterInfo[] parameterInfo = methodInfo.GetParameters();

			CallbackControlPermissibleAttribute[] callbackControlPermissibleAttributes = (CallbackControlPermissibleAttribute[])methodInfo.GetCustomAttributes( typeof( CallbackControlPermissibleAttribute ), true );

			if ( callbackControlPermissibleAttributes.Length == 0 || !callbackControlPermissibleAttributes[ 0 ].Permissible )
            {
				e.Output.Write("<script type='text/javascript'>alert(\"CallbackControl: The method specified by the callback control does not have the CallbackControlPermissible attribute set.\");</script>");
			} // If
			else 
            {
				// The split strings are passed unconverted, matching the all-string signature used
				// for the lookup.
				object data = methodInfo.Invoke( DataProvider, inputParams );

				string output = string.Empty;
				// Only these two result types produce text. Any other type leaves output as
				// string.Empty, so an empty response is written.
				switch ( data.GetType().ToString() )
				{
					// We assume it is a list of ISearchSelectItem objects
					case "System.Collections.Generic.List`1[Brareza.WebControls.ISearchSelectItem]":
						// inputParams[1] is parsed as a size limit. A value of -1, or a list count
						// below the limit, marks the list as complete. With a limit of 20, 12
						// items give moreItems false, while 20 items give true.
						if ( int.Parse( inputParams[ 1 ] ) == -1 ||
							 ( ( IList<ISearchSelectItem> )data ).Count < int.Parse( inputParams[ 1 ] ) )
                        {
							output = "<items moreItems=\"false\">";
						}
						else
                        {
							output = "<items moreItems=\"true\">";
						}

						foreach ( ISearchSelectItem i in ( IList<ISearchSelectItem> )data )
						{
							// Only items whose text starts with inputParams[0], ignoring case, are
							// written. The moreItems flag above was taken from the full list
							// count, not from this filtered set.
							if ( i.Text.IndexOf( inputParams[ 0 ], StringComparison.CurrentCultureIgnoreCase ) == 0 )
                            {
								output += "<item text=\"" + SecurityElement.Escape( i.Text ) + "\" value=\"" + SecurityElement.Escape( Convert.ToString( i.Value ) ) + "\" />";
							}
						}

						output += "</items>";
						// Every < and > in the built XML becomes awc_LT_sp or awc_GT_sp. Brackets
						// inside the text and value attributes were already turned into &lt; and
						// &gt; by SecurityElement.Escape, so those stay as entities.
						output = output.Replace( "<", "awc_LT_sp" ).Replace( ">", "awc_GT_sp" );
						break;

					case "System.String":
						// We assume whatever's here is already xml
						output = ( string )data;
						// A string result gets a different encoding from the list branch: its
						// angle brackets become &lt; and &gt;.
						output = output.Replace( "<", "&lt;" ).Replace( ">", "&gt;" );
						break;
				}

				// Write xml to the output stream sent by the client
				e.Output.Write( output );
			}

			// CallbackStart is raised after the response is written, whether or not the method was
			// permitted.
			if ( CallbackStart != null )
            {
                CallbackStart( this, new CallbackStartEventArgs( e ) );
            }
        }
    }

	public class CallbackStartEventArgs : CallBackEventArgs
        {
		/// <summary>
		/// Carries over the incoming args' Output, Parameter and Parameters, so CallbackStart
		/// handlers read the same request and writer.
		/// </summary>
		public CallbackStartEventArgs( CallBackEventArgs e ) : base( e.Output )
                {
			Output = e.Output;
			Parameter = e.Parameter;
			Parameters = e.Parameters;
                }
    }
}
