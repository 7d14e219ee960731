using System;
using System.Text;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using System.IO;
using Microsoft.Win32;

using JaltaTia.CommonLibrary.GUI.Forms;
using JaltaTia.CommonLibrary.GUI.Util;

namespace JaltaTia.CommonLibrary.Security
{
	[System.Security.Permissions.StrongNameIdentityPermission(System.Security.Permissions.SecurityAction.LinkDemand, PublicKey="00240000048000009400000006020000002400005253413100040000010001002709CE6F2693CF0ACA86EBA8D7F92DF55F94923BBC620BCB365F8478CCA38305A65B21B9ECE9FA023D6746C0829C13F2F3623F5B15AC3473D71FD3518BBC6A2A69F1FE69A35C1CF643D50C575B51CF965C247566D6E3A7654F4901BFF8CE5139EC4BA0DC2DE772E5C0342E27A8B576633455B5D20F13FB9EA63A2E4D30C3F7CB")]
	public class LimitationManager
	{
		private const string hashKey = "485832093493";

		private string strRegKeyPath;
		int noCompRemaining = 0;

		public int CompressionsRemainingInt{
			get{
				return noCompRemaining;
			}
		}

		public string CompressionsRemaining{
			get{
				// Zero also occurs before any read and right after the first run stores 0.
				if(noCompRemaining == 0)
					return "N\\A";
				else
					return noCompRemaining.ToString();
			}
		}

		public LimitationManager(string strKeyPath, bool killAppOnExpire, bool displayMessageboxes)
		{
			this.killAppOnExpire = killAppOnExpire;
			this.displayMessageboxes = displayMessageboxes;
			strRegKeyPath = strKeyPath;
		}


		public LimitationManager(string strKeyPath)
            : this(strKeyPath, true, true){}

		/// <summary>
		/// Returns 0 when the value matches. Returns 1 when it is present but differs in length or
		/// content. Returns 2 when the key or value is missing, or on any error, such as bad base64
		/// or a non-string value.
		/// </summary>
		private int CheckRegistryKeyMatches(byte[] bytes)
		{
			try
			{
				RegistryKey key = Registry.ClassesRoot.OpenSubKey(strRegKeyPath);
			
				if(key == null)
					return 2;
			
				object val = key.GetValue("sskey");

				if(val == null)
					return 2;

				byte[] regBytes = Convert.FromBase64String((string)val);

				if(regBytes.Length != bytes.Length)
					return 1;

				for(int c=0; c<regBytes.Length; c++)
					if(regBytes[c] != bytes[c])
						return 1;

			}
			catch{return 2; }

			return 0;
		}


		private bool ShowRegForm(Form pForm, JaltaTia.CommonLibrary.GUI.Forms.RegForm myRegForm)
		{
			if(myRegForm == null)
				return true;

			if(myRegForm.ShowDialog(pForm) == DialogResult.Yes)
				return true;

			return false;
		}

		bool killAppOnExpire = true;
		bool displayMessageboxes = true;

		/// <summary>
		/// A null form counts as accepted. Accepting stores a count of 0 with a matching registry
		/// value.
		/// </summary>
		private bool DoFirstRun(Form pForm, JaltaTia.CommonLibrary.GUI.Forms.RegForm myRegForm)
		{ 
			if(!ShowRegForm(pForm, myRegForm))
			{
				KillApp();
				return false;
			}
			else
				StoreRuns(0);

			return true;
		}

		private void HaveExpired()
		{
			if(displayMessageboxes)
				MessageBox.Show("This trial version of " + CommonUtil.GetApplicationName()  + 
					" has expired", "Error");	// Message version upgrade
			// Exit happens only when killAppOnExpire is set. Callers still return false so
			// start-up stops either way.
			KillApp();
		}

		private int GetNumberOfRuns(string filename)
		{
			FileStream fs = new FileStream(filename, FileMode.Open);
			byte[] encBytes = new byte[fs.Length];
			fs.Read(encBytes, 0, encBytes.Length);
			fs.Close();

			byte[] bytesSec = EncDec.Decrypt(encBytes, hashKey);
			string str = System.Text.Encoding.ASCII.GetString(bytesSec, 0, bytesSec.Length);

			// Any text that is not a whole number throws here. The caller treats that as
			// tampering, not as a first run.
			noCompRemaining = int.Parse(str);
			return noCompRemaining;
		}

		private bool DoesRegistryKeyExist()
		{
			try
			{
				RegistryKey key = Registry.ClassesRoot.OpenSubKey(strRegKeyPath, true);

				if(key == null)
					return false;

				if(key.GetValue("sskey") == null)
					return false;
			}
			catch{return false; }

			return true;
		}
		
		private void CreateRegistryKey(string val)
		{
			RegistryKey regKey =
				Registry.ClassesRoot.CreateSubKey(strRegKeyPath);
			regKey.SetValue("sskey", val);
		}

		public bool InitialiseRunChecks(Form pForm, JaltaTia.CommonLibrary.GUI.Forms.RegForm myRegForm, int numberRunsAllowed)
		{
			if(CommonUtil.IsFirstRun())
			{
				if(AppBase.IsFreeApp || AppBase.IsTrialVersion)
				{
					if(!DoFirstRun(pForm, myRegForm))
						return false;
				}
			}


			if(AppBase.IsFreeApp || AppBase.IsTrialVersion)
				SendDataIfRequired();

			string str = CommonUtil.GetHiddenFilename();

			// Non-trial builds leave an empty value and an empty file. The trial path below
			// deletes both, so those leftovers lead to a first run rather than an expiry.
			if(!AppBase.IsTrialVersion || AppBase.IsFreeApp)
			{
				this.CreateRegistryKey("");
				File.Create(CommonUtil.GetHiddenFilename()).Close();
				return true;
			}


			// we try tidy up previous runs no matter what by attempting to...
			//
			// try to delete the dodgy sskey value added by earlier versions
			try
			{
				RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(strRegKeyPath, true);

				if(regKey != null)
				{
					object obj = regKey.GetValue("sskey");
					if(obj != null && obj is string)
					{
						string strVal = (string)obj;
						if(strVal == "")
						{
							// delete it, it was put there by a previous run
							regKey.DeleteValue("sskey");
						}
					}
				}
			}
			catch{/* ignore errors*/}

			// try deleting hidden file if it is 0 bytes in length
			try
			{
				FileInfo fi = new FileInfo(str);
				if(fi.Exists)
				{
					// A zero-byte file would fail to decrypt and end the program. Deleting it
					// makes this run a first run instead.
					if(fi.Length <= 0)
						fi.Delete();
				}
			}
			catch{/*ignore errors*/}

			bool firstRun = false;
			int nRuns = 0;
			try
			{
				nRuns = GetNumberOfRuns(str);
			}
			catch(FileNotFoundException)
			{
				// Only a missing file counts as a first run.
				firstRun = true;
			}
			catch(Exception )
			{
				// there must be a decryption error that could be caused by someone
				// interfering with the file. In light of this we just quit the app

				HaveExpired();
				return false;
			}

			// Check the creation and last write time of the hidden file
			int raw;
			byte[] encBytes;
			try
			{
				if(!firstRun)
				{
					DateTime timeCreation = File.GetCreationTimeUtc(str);
				
					// This formula must stay identical to the one in StoreRuns. It ties the stored
					// count to the file's creation and last-write times, so rewriting the file by
					// any other means leaves the registry value unmatched. Each tick count keeps
					// only its low 32 bits, and the sum may wrap silently.
					raw = (int)timeCreation.Ticks + (int)File.GetLastWriteTimeUtc(str).Ticks + nRuns;
					encBytes = EncDec.Encrypt(System.Text.Encoding.ASCII.GetBytes(raw.ToString()), hashKey);
					int ret = CheckRegistryKeyMatches(encBytes);
				
					// Both 1 and 2 fall through to expiry.
					switch(ret)
					{
						case 0:
							// sskey exists and it matches, lets carry on
							break;
						case 1:
							// It means the registry key does exist but it doesn't match
						case 2:
							// Registry key doesn't exist - Worry!
							HaveExpired();	// Message version upgrade

							return false;
					}
				}
				else
				{
					// If the registry key exists without the hidden file,
					// exit the app
					if(DoesRegistryKeyExist())
					{
						HaveExpired();	// Message version upgrade
						return false;
					}
				}
			}
			catch
			{
				HaveExpired();	// Message version upgrade
				return false;
			}


			// Check if it is Trial Version
			if(numberRunsAllowed != 0)	// We have finite number of runs
			{
				// How many runs are remaining
				if(nRuns >= numberRunsAllowed)
				{
					HaveExpired();	// Message version upgrade
					return false;
				}
				else
				{
					// For example, 10 allowed with 3 used shows "7 run(s) left". The last
					// permitted run shows 1.
					if(displayMessageboxes)
						MessageBox.Show("This is a trial version of " + CommonUtil.GetApplicationName() + ". You have " + ((numberRunsAllowed - nRuns)) + " run(s) left.",
							"Information");	// Tell user about evaluation license (register)
				}
			}

			return true;
		}


		public void UpdateRegistry()
		{
			// shortcut the rest if we're not in a trial
			if(!AppBase.IsTrialVersion || AppBase.IsFreeApp)
				return;

			// If the file cannot be read, the count restarts from zero and 1 is stored.
			int nRuns = 0;
			try
			{
				nRuns = GetNumberOfRuns(CommonUtil.GetHiddenFilename());
			}
			catch{}

			nRuns++;		// increment
			StoreRuns(nRuns);
		}

		private void StoreRuns(int numRuns)
		{
			string filename = CommonUtil.GetHiddenFilename();

			FileStream writeStream = new FileStream(filename, FileMode.Create);	

			byte[] encBytes = EncDec.Encrypt(System.Text.Encoding.ASCII.GetBytes(numRuns.ToString()), hashKey);

			writeStream.Write(encBytes, 0, encBytes.Length);
			writeStream.Close();

			// Now update Registry
			DateTime timeCreation = File.GetCreationTimeUtc(filename);
				
			// This runs after the stream is closed so the last-write time includes this write. It
			// must match the check in InitialiseRunChecks exactly.
			int raw = (int)timeCreation.Ticks + (int)File.GetLastWriteTimeUtc(filename).Ticks + numRuns;
			encBytes = EncDec.Encrypt(System.Text.Encoding.ASCII.GetBytes(raw.ToString()), hashKey);

			CreateRegistryKey(Convert.ToBase64String(encBytes));

			noCompRemaining = numRuns;
		}

		private void KillApp()
		{
			// Ask the application to exit if configured to do so
            if (killAppOnExpire)
			    Application.Exit();
		}

		private void SendDataIfRequired()
		{
			RegData regData = CommonUtil.GetRegistrationData();
			if(!regData.blSent)
			{
				if (AppBase.LicenseFile != null && AppBase.LicenseFile.DontSendActivationEmail)
					return;	// don't try sending activation emails
				Dictionary<string, string> dict = regData.GetDictionary();
				dict.Add("ResellerRegistrationEmail", AppBase.ResellerRegistrationEmail);
				if (AppBase.LicenseFile != null)
				{
					dict.Add("ResellerID", AppBase.LicenseFile.ResellerID.ToString());
					dict.Add("ResellerName", AppBase.LicenseFile.ResellerName);
				}
				CommonUtil.SendHTTPRequestToBeast(
					dict,
					new myBoolObjectDel(OnRegDataSent),
					regData);
			}
		}

		/// <summary>
		/// Saving a false result means the details are sent again on the next start.
		/// </summary>
		private void OnRegDataSent(bool done, object state)
		{
			RegData regData = (RegData)state;
			regData.blSent = done;

			CommonUtil.SetRegistrationData(regData);
		}
	}
}
