using System;
using Licensemanager;

// A host program's start: it asks for the licence before it does anything else.
static class Program
{
    [STAThread]
    static void Main()
    {
        ActivationForm.LicenseInfo info = ActivationForm.CheckLicense(true);
        Console.WriteLine("Product: " + info.Product);
        Console.WriteLine("Status: " + info.Status);
        Console.WriteLine("TrialStatus: " + info.TrialStatus);
        Console.WriteLine("Valid: " + info.Valid);
    }
}
