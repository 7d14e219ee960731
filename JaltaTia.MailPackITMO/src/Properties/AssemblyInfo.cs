using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("MailPackIT MO")]
[assembly: AssemblyProduct("MailPackIT MO")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("JaltaTia.Tests")]
