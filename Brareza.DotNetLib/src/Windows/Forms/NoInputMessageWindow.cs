/*
 * Shows a wait-cursor message window with a logo over an owner form and keeps that owner disabled
 * while it exists. Callers get it only through Create, which disables the owner, shows and paints
 * the window at once and returns it; disposing the window hides it and re-enables and refocuses
 * the owner.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Brareza.DotNetLib.Windows.Forms
{
	/// <summary>
	/// A message window that disables its owner while it is displayed.
	/// </summary>
	public sealed class NoInputMessageWindow : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label m_Message;
		private System.Windows.Forms.PictureBox m_BrarezaLogo;
		private System.ComponentModel.Container components = null;

		private Form m_Owner;


		/// <summary>
		/// The owner is kept here so Dispose can re-enable it; Create sets the Owner property
		/// separately.
		/// </summary>
		private NoInputMessageWindow(Form setOwner, string setTitle, string setMessage)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Object construction
			//
			m_Owner = setOwner;

			//
			// Setup form to display message
			//
			Text = setTitle;
			m_Message.Text = setMessage;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				Hide();

				// Disposal is the only place the owner is re-enabled, so a window that is never
				// disposed leaves the owner disabled.
				if(m_Owner != null)
				{
					m_Owner.Enabled = true;
					m_Owner.Focus();
				}

				if(components != null)
					components.Dispose();
			}

			base.Dispose(disposing);
		}

		public static NoInputMessageWindow Create(Form setOwner, string setTitle, string setMessage)
		{
			NoInputMessageWindow obj = new NoInputMessageWindow(setOwner, setTitle, setMessage);

			setOwner.Enabled = false;
			obj.Owner = setOwner;
			obj.CenterToParent();
			obj.Show();
			// Forces an immediate paint, so the message appears even if the caller then busies the
			// UI thread with long work.
			obj.Update();

			return obj;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NoInputMessageWindow));
			this.m_Message = new System.Windows.Forms.Label();
			this.m_BrarezaLogo = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// m_Message
			// 
			this.m_Message.Location = new System.Drawing.Point(64, 8);
			this.m_Message.Name = "m_Message";
			this.m_Message.Size = new System.Drawing.Size(408, 48);
			this.m_Message.TabIndex = 0;
			// 
			// m_BrarezaLogo
			// 
			this.m_BrarezaLogo.Image = ((System.Drawing.Image)(resources.GetObject("m_BrarezaLogo.Image")));
			this.m_BrarezaLogo.Location = new System.Drawing.Point(8, 8);
			this.m_BrarezaLogo.Name = "m_BrarezaLogo";
			this.m_BrarezaLogo.Size = new System.Drawing.Size(48, 48);
			this.m_BrarezaLogo.TabIndex = 1;
			this.m_BrarezaLogo.TabStop = false;
			// 
			// NoInputMessageWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(472, 62);
			this.ControlBox = false;
			this.Controls.Add(this.m_BrarezaLogo);
			this.Controls.Add(this.m_Message);
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NoInputMessageWindow";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "NoInputMessageWindow";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
