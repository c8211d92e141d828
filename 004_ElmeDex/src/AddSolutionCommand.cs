using System;
using System.IO;
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    /// <summary>
    /// Adds the licence manager's package (Resources\SyviTra.wsp beside the installer) to the
    /// farm's solution store. Rollback removes it again once it is no longer deployed.
    /// </summary>
    class AddSolutionCommand : SolutionCommand
    {
        internal override bool Execute()
        {
            string solutionFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.SolutionFile);
            SPFarm.Local.Solutions.Add(solutionFile);
            return true;
        }

        internal override bool Rollback()
        {
            return RemoveSolution();
        }
    }
}
