/*
 * Console entry point that prints a fixed greeting and exits.
 */
using System;

namespace dravevio.TrayIcon
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Hello World!");
        }
    }
}
