/*
 * Records the shipped version as the farm's installed version and keeps the previous value so
 * Rollback can restore it; if Rollback runs without Execute, it writes null.
 */
namespace ElmeDex
{
    using System;

    class RegisterVersionNumberCommand : Command
    {
        private Version oldVersion;

        internal override bool Execute()
        {
            this.oldVersion = Constants.InstalledVersion;
            Constants.InstalledVersion = Constants.SolutionVersion;
            return true;
        }
        internal override bool Rollback()
        {
            Constants.InstalledVersion = this.oldVersion;
            return true;
        }
    }
}
