using System;
using System.IO;
using System.Threading;

namespace JaltaTia.MailPackITMO
{
	/// <summary>
	/// Started by Connect, which waits until this process holds the named mutex and then goes on
	/// to connect the add-in (and ends this process). Only one instance holds it.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			bool createdNew;
			long unq = 7615193904623;
			string ourmutexname = unq.ToString();
			Mutex m = new Mutex(true, ourmutexname, out createdNew);

			if (!createdNew)
				return;

			// Named mutexes are not shared between processes on Mono: the lock on a file of the
			// same name in the temp folder is what Connect sees there. While an earlier instance
			// holds it, this one waits for it, so it is still running when Connect ends it.
			FileStream lockFile = new FileStream(Path.Combine(Path.GetTempPath(), ourmutexname), FileMode.OpenOrCreate);
			while (true)
				try { lockFile.Lock(0, 1); break; }
				catch (IOException) { Thread.Sleep(100); }

			Thread.Sleep(Timeout.Infinite);

			GC.KeepAlive(m);
			GC.KeepAlive(lockFile);
		}
	}
}
