/*
 * Removes this installer's own web.config entries from Central Administration; it has no undo.
 */
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    class ResetConfig : ConfigCommand
    {
        internal override bool Execute()
        {
            this.DeleteConfigEntries();
            return true;
        }

    }
}
