using Microsoft.SharePoint;

namespace ElmeDex
{
    /// <summary>
    /// Abstract and empty: it adds no members to Command.
    /// </summary>
    abstract class ResourceFiles : Command
    {
    }
}
