/*
 * Abstract contract for the per-format compression handlers. It defines section progress events,
 * properties describing the format and its library, and the OneTimeInit, Process and
 * OneTimeDispose lifecycle. GetCompQuality is the only concrete member, so every handler shares
 * one quality-to-number mapping.
 */
using System.Security.Principal;
using System.Security.Cryptography;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;

using JaltaTia.CommonLibrary;

namespace JaltaTia.CML
{
	internal abstract class ICompFormat
	{
		internal abstract event myIntDel  OnSectionCounted;
		internal abstract event myIntDel  OnSectionCompressed;

		internal abstract bool StopCompression {get; set;}
		internal abstract bool IsActive{get;}
		internal abstract CompressionTypeEnum CompressionType {get;}
		internal abstract string[] Extensions {get;}
		internal abstract string	LibraryVersion{get;}

		/// <summary>
		/// Low gives 90, Medium gives 87 and High gives 85. Any other value leaves the initial 0.
		/// </summary>
		internal int GetCompQuality(CompressionQuality cmpLevel)
		{
			int intCompQuality = 0;

			switch (cmpLevel)
			{
				case CompressionQuality.Low:
				{
					intCompQuality = 90;
					break;
				}
				case CompressionQuality.Medium:
				{
					intCompQuality = 87;			
					break;
				}
				case CompressionQuality.High:
				{
					intCompQuality = 85;			
					break;
				}
			}
			return (intCompQuality);
		}

		internal abstract void OneTimeInit(object objCompQuality, bool blWriteCompLogs,string strTempDirectory, bool blAllowKillOfficeApps);
		internal abstract void OneTimeDispose();
		internal abstract CMLResultArgs Process (string strInputObjPath, string strOutputObjectPath);
		internal abstract string GetCompLevel();
	}
}
