// Does Outlook's part for the add-in, and no more: loads it (Connect), runs the message loop,
// composes one mail from the files named on the command line, sends it (the Outlook stand-in
// raises ItemSend) and writes the sent mail's attachments into a folder. --options opens the
// options dialog instead. At exit it unloads the add-in.
//
//   OutlookHost.exe <output folder> <file>...
//   OutlookHost.exe --options
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Extensibility;
using JaltaTia.MailPackITMO;

using Outlook = Microsoft.Office.Interop.Outlook;

static class Program
{
	static Outlook.Application outlook;
	static string[] arguments;

	[STAThread]
	static int Main(string[] args)
	{
		if (args.Length < 1 || (args[0] != "--options" && args.Length < 2))
		{
			Console.Error.WriteLine("usage: OutlookHost.exe <output folder> <file>...\n       OutlookHost.exe --options");
			return 2;
		}
		arguments = args;

		outlook = new Outlook.Application();
		Connect addIn = new Connect();
		Array custom = new object[0];
		addIn.OnConnection(outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom);
		addIn.OnStartupComplete(ref custom);

		// The add-in connects from its own timer, once its resource process holds the mutex, and
		// then ends that process: the user's part starts when it is gone. Mono names the process
		// after the runtime, so it is found by its command line, among this host's children.
		string parent = "\nPPid:\t" + Process.GetCurrentProcess().Id + "\n";
		Timer wait = new Timer();
		wait.Interval = 200;
		wait.Tick += delegate
		{
			foreach (Process process in Process.GetProcesses())
				try
				{
					if (File.ReadAllText("/proc/" + process.Id + "/status").Contains(parent)
						&& File.ReadAllText("/proc/" + process.Id + "/cmdline").Contains("MailPackIT_Resources.exe"))
						return;
				}
				catch (IOException) { }
			wait.Stop();
			UserPart();
			Application.ExitThread();
		};
		wait.Start();
		Application.Run();

		addIn.OnBeginShutdown(ref custom);
		addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
		return 0;
	}

	static void UserPart()
	{
		if (arguments[0] == "--options")
		{
			Console.WriteLine("Options dialog: " + outlook.ShowOptionsDialog());
			return;
		}

		Outlook.MailItem mail = (Outlook.MailItem)outlook.CreateItem(Outlook.OlItemType.olMailItem);
		mail.Subject = "Attachments";
		mail.Body = "";
		for (int i = 1; i < arguments.Length; i++)
			mail.Attachments.Add(Path.GetFullPath(arguments[i]), Outlook.OlAttachmentType.olByValue, 1, Path.GetFileName(arguments[i]));

		mail.Send();
		if (!mail.Sent)
		{
			Console.WriteLine("Send cancelled");
			return;
		}

		string folder = arguments[0];
		Directory.CreateDirectory(folder);
		Console.WriteLine("Sent " + mail.Attachments.Count + " attachment(s) into " + folder + ":");
		for (int i = 1; i <= mail.Attachments.Count; i++)
		{
			Outlook.Attachment attachment = mail.Attachments[i];
			string path = Path.Combine(folder, attachment.FileName);
			attachment.SaveAsFile(path);
			Console.WriteLine("  " + attachment.FileName + " (" + new FileInfo(path).Length + " bytes)");
		}
	}
}
