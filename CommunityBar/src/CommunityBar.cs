/*
 * The main bar window: it builds a places section and, in contacts mode, a contacts section, and
 * shows a "Disconnected. Connect?" button while the model is not running. On load the user is
 * prompted to log in; any result but OK exits, otherwise Connect starts the model. The model's
 * Started event hides the button and adds the sections. Stopped removes them, builds fresh ones
 * and shows the button again so the user can reconnect. Closing the window stops the model, and a
 * timer forces a garbage collection every 30 seconds.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SideItem;
using CbModel;
using BarInterface;

namespace CommunityBar
{
	public class CommunityBar : BarInterface.MainBar  
	{
		private CbModel.MainModel mainModel;
		private System.ComponentModel.IContainer components;

		private PlacesSection places;
		private ContactsSection contacts;
		private System.Windows.Forms.Button disconnectedButton;
		private System.Windows.Forms.Timer gcTmr;

		public CommunityBar()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// This must follow InitializeComponent, because mainModel is created there and would
			// still be null before it.
			places = new PlacesSection( mainModel );

			// When ContactsMode is false, contacts stays null; mainModel_Started checks the same
			// flag before adding it.
			if( mainModel.ContactsMode )
				contacts = new ContactsSection( mainModel );
			
			disconnectedButton = new System.Windows.Forms.Button();
			disconnectedButton.Dock = System.Windows.Forms.DockStyle.Top;
			disconnectedButton.Text = "Disconnected. Connect?";
			disconnectedButton.Click += new EventHandler( DisconnectedButton_Click );

			this.Controls.Add( disconnectedButton );

			gcTmr = new System.Windows.Forms.Timer();
			// The interval is in milliseconds, so 30000 is 30 seconds.
			gcTmr.Interval = 30000;
			gcTmr.Tick += new EventHandler( gcTmr_Tick );
			gcTmr.Start();
		}

		private void StartUp()
		{
			
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mainModel = new CbModel.MainModel( this.components );
			// 
			// mainModel
			// 
			this.mainModel.SynchronizingObject = this;
			this.mainModel.Started += new System.EventHandler(this.mainModel_Started);
			this.mainModel.Stopped += new System.EventHandler(this.mainModel_Stopped);
			
			// 
			// CommunityBar
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Name = "CommunityBar";
			this.Reorientable = false;
			this.Text = "CB";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CommunityBar_Closing);
			this.Load += new System.EventHandler(this.CommunityBar_Load);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run( new CommunityBar() );
		}

		private void CommunityBar_Load(object sender, System.EventArgs e)
		{
			// Cancel or any other non-OK result ends the application without connecting.
			if( DialogResult.OK != mainModel.PromptForLogin() )
				Application.Exit();
			else
				Connect();
		}

		private void mainModel_Started(object sender, EventArgs e)
		{
			disconnectedButton.Visible = false;
			AddSection( places );

			if( mainModel.ContactsMode )
				AddSection( contacts );
		}

		private void CommunityBar_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			mainModel.Stop();	
		}
		
		private void DisconnectedButton_Click(object sender, System.EventArgs e)
		{
			Connect();
		}
		
		private void Connect()
		{
			disconnectedButton.Text = "Connecting";
			// The button stays disabled until mainModel_Stopped enables it again.
			disconnectedButton.Enabled = false;
			mainModel.Start();
		}

		private void mainModel_Stopped(object sender, EventArgs e)
		{
			RemoveSection( places );
			RemoveSection( contacts );

			// New section objects are built so that the next Started adds fresh instances, not the
			// ones just removed.
			places = new PlacesSection( mainModel );
			if( mainModel.ContactsMode )
				contacts = new ContactsSection( mainModel );

			disconnectedButton.Text = "Disconnected. Connect?";
			disconnectedButton.Visible = true;
			disconnectedButton.Enabled = true;
		}	
		
		private void gcTmr_Tick(object sender, EventArgs e)
		{
			GC.Collect();
		}
	}
}
