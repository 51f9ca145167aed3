using System;
using Bravilio.Licensing;

namespace Checkout
{
    /// <summary>
    /// Checks units of a licence feature out and back in:
    /// dotnet run --project examples/Checkout -- &lt;feature&gt; &lt;units&gt;
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var manager = new LicenseManager();
            manager.CheckoutAllAvailableLicenses(args[0], uint.Parse(args[1]), out var handle, out var units,
                out var error);
            Console.WriteLine("Handle: " + handle);
            Console.WriteLine("Units granted: " + units);
            Console.WriteLine("Error: " + error);

            manager.CheckInLicense(handle, out var checkInError);
            Console.WriteLine("Check-in error: " + checkInError);
        }
    }
}
