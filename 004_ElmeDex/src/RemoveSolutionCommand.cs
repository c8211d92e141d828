namespace ElmeDex
{
    /// <summary>
    /// Removes the package from the solution store; false while it is still deployed, so the
    /// runner polls again.
    /// </summary>
    class RemoveSolutionCommand : SolutionCommand
    {
        internal override bool Execute()
        {
            return RemoveSolution();
        }
    }
}
