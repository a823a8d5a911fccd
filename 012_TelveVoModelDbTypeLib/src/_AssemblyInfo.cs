using System;
using System.Reflection;
using System.Security;
using System.Runtime.InteropServices;

[assembly: AssemblyProduct("TelveVo.ModelDb.TypeLib")]
[assembly: CLSCompliant(true)] 
[assembly: ComVisible(false)]
[assembly: AllowPartiallyTrustedCallers]
[assembly: Guid("A9110A9D-D374-4e30-8DF1-A5B01CD9E838")]

#region Version Information

[assembly: AssemblyVersion("3.0.0.0")]
[assembly: AssemblyFileVersion("3.0.0.0")]	
[assembly: AssemblyInformationalVersion("3.0.0.0 (Visual Terrier)")]

#endregion
