namespace ElmeDex
{
    /// <summary>
    /// Removes the licence manager's resource files from Central Administration's
    /// App_GlobalResources (what ADDResourceFiles copied).
    /// </summary>
    class DeleteResourceFiles : ResourceFiles
    {
        internal override bool Execute()
        {
            DeleteFiles();
            return true;
        }
    }
}
