// The licence flow of a program that uses Lorririx.API: check, trial, registration.
// dotnet run --project example -- <licence file> <product id> [<registration code>]
using System;
using System.IO;
using Lorririx.API.Security;

if (args.Length < 2)
{
    Console.WriteLine("usage: example <licence file> <product id> [<registration code>]");
    return 2;
}
string file = args[0], productId = args[1];

bool valid = SoftDog.CheckLicence(file);
if (!File.Exists(file))
{
    SoftDog.CreateEmptyLicence(file, productId, "");
    valid = SoftDog.CheckLicence(file);
}
if (args.Length > 2)
{
    bool right = SoftDog.CheckRegistCode(file, productId, SoftDog.MacCode, args[2]);
    Console.WriteLine(right ? "Registration code accepted." : "Registration code is wrong.");
    valid = SoftDog.CheckLicence(file);
}

Console.WriteLine(valid ? "Licence holds." : "Licence does not hold.");
Console.WriteLine("ProdID:   " + SoftDog.ProdID);
Console.WriteLine("MacCode:  " + SoftDog.MacCode);
Console.WriteLine("RegCode:  " + SoftDog.RegCode);
Console.WriteLine("SpairDay: " + SoftDog.SpairDay);
return valid ? 0 : 1;
