using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

// 一般信息通过以下属性集控制。更改这些属性
// 值可修改与程序关联的信息。
[assembly: AssemblyTitle("")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyDelaySign(true)]

//security
[assembly: AssemblyKeyFile("zalsara_pubkey.snk")]
[assembly: SecurityPermission(SecurityAction.RequestMinimum, Execution=true)]

// 如果此项目向 COM 公开，则下列 GUID 用于类型库的 ID
[assembly: GuidAttribute("a484cbbe-b3fb-4d8e-8472-977e40e410bb")]
[assembly: AssemblyVersion("1.0.0.0")]

[assembly: ReflectionPermission(SecurityAction.RequestMinimum, Flags = ReflectionPermissionFlag.RestrictedMemberAccess)]
[assembly: PermissionSet(SecurityAction.RequestMinimum)]
