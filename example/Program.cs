// The host's part: reads the connection settings, registers the module's host classes, signs in and lists the branch's mechanics.
using System;
using System.IO;
using AvalancheX;
using AvalancheX.Security;
using AvalancheX.Services;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.Library.BELSADEX.PriceList;
using VELVITO.Library.Core;
using VELVITO.Library.PriceList;
using VELVITO.Library.BELSADEX.Security;

// Both a login and a password are required; with fewer arguments the program prints its usage and
// exits with code 2, which differs from the sign-in failure code 1.
if (args.Length < 2)
{
    Console.WriteLine("usage: example LOGIN PASSWORD");
    return 2;
}
// The settings come from example.ini in the executable's own folder and are loaded before any
// service is registered or sign-in is attempted.
ApplicationContext.ConfigurationManager.Load(Path.Combine(AppContext.BaseDirectory, "example.ini"));
// The three host classes are registered ahead of Login and MechanicCollection.Get.
ServiceProvider.Register<IIdentityFetcher>(new IdentityFetcher());
ServiceProvider.Register<IContactLoader>(new ContactLoader());
ServiceProvider.Register<IPriceSearchProvider>(new PriceSearchProvider());

// The machine name is sent along with the credentials; a false result ends the program with code
// 1.
if (!AvalanchePrincipal.Login(new IdentityParams { IdentityType = IdentityType.Login, FirstParam = args[0], SecondParam = args[1], HostName = Environment.MachineName }))
{
    Console.WriteLine("Sign-in failed.");
    return 1;
}
// ApplicationContext.User is read only after Login has returned true.
var identity = ApplicationContext.User.Identity;
Console.WriteLine($"Signed in: {identity.Name} (user {identity.IDUser}), branch {identity.IDBranch}");
Console.WriteLine("Mechanics of the branch:");
foreach (var mechanic in MechanicCollection.Get())
    Console.WriteLine($"  {mechanic.IDContact}  {mechanic.Name}");
return 0;
