using System;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace JaltaTia.MailPackITMO
{
	public partial class Connect
	{
		/// <summary>
		/// Runs from the timer once the resource process holds the named mutex: creates and
		/// initialises the App, then hooks the send and options events through the fields that
		/// Shutdown unhooks.
		/// </summary>
		private void DoConnection()
		{
			try
			{
				app = new App();
				app.Initialise();

				// A refused licence or an ended trial leaves the add-in hooked but doing nothing.
				if (App.AddinCompletelyDisabled)
					JaltaTia.CommonLibrary.CommonUtil.LogError(new Exception("No valid licence, or the trial has ended"), "MailPackIT MO is disabled");

				itemSendHandler = new Outlook.ApplicationEvents_10_ItemSendEventHandler(app_ItemSend);
				outlookApp.ItemSend += itemSendHandler;

				optionsPageHandler = new Outlook.ApplicationEvents_10_OptionsPagesAddEventHandler(applicationObject_OptionsPagesAdd);
				outlookApp.OptionsPagesAdd += optionsPageHandler;
			}
			catch (Exception ex)
			{
				App.HandleError(ex, "Error connecting the add-in to Outlook");
			}
		}
	}
}
