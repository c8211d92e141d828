/*
 * Clears the farm's recorded solution version; it has no undo step.
 */
namespace ElmeDex
{
    class UnregisterVersionNumberCommand : Command
    {
        internal override bool Execute()
        {
            Constants.InstalledVersion = null;
            return true;
        }
    }
}
