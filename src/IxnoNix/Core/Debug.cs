using System;

namespace IxnoNix.Core
{
    public static class Debug
    {
        /// <summary>
        /// Reports a failed expectation and goes on.
        /// </summary>
        public static void Fail(string aMessage)
        {
            // Output goes to standard error, prefixed with "Fail: ".
            Console.Error.WriteLine("Fail: " + aMessage);
        }
    }
}
