/*
 * Passes command-line arguments to SimApplication.Main and returns its result as the exit code.
 */
using System;


namespace Alvovio.Installation.Automation.Console
{
    class Console
    {
        [STAThread]
        private static int Main(string[] args)
        {
           return SimApplication.Main(args); 
        }
    }
}
